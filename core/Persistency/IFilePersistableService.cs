namespace Elvavex.Persistency
{
    /// <summary>
    /// File locations of the items of a file-backed persistable service.
    /// </summary>
    internal interface IFilePersistableService
    {
        string GetFilePath(IPersistable item);

        string GetDataFilePath(IPersistable item);

        string GetRelativeDataFilePath(IPersistable item);

        string GetRelativeDirectory(IPersistable item);
    }
}
