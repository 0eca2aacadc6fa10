namespace Elvavex.Persistency
{
    /// <summary>
    /// A record owned by a site.
    /// </summary>
    public interface ISitePersistable : IPersistable
    {
        string SiteName { get; set; }
    }
}
