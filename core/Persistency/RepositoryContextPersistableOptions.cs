namespace Elvavex.Persistency
{
    /// <summary>
    /// Options of content persistence.
    /// </summary>
    public class RepositoryContextPersistableOptions
    {
        /// <summary>
        /// The repository that holds the content schemas.
        /// </summary>
        public string RepositoryName { get; set; } = "base";
    }
}
