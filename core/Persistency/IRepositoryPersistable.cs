namespace Elvavex.Persistency
{
    /// <summary>
    /// A record stored in a data repository.
    /// </summary>
    public interface IRepositoryPersistable : IPersistable
    {
        string RepositoryName { get; set; }
    }
}
