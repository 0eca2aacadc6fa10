namespace Elvavex.Common
{
    /// <summary>
    /// An object with a comparable identity (grid rows).
    /// </summary>
    public interface IIdentifiable
    {
        object Id { get; }
    }
}
