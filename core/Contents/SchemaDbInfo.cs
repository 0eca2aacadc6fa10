namespace Elvavex.Contents
{
    /// <summary>
    /// A row of the SchemaInfos table: the version of a schema created in the repository, or a marker
    /// such as "account__account".
    /// </summary>
    public class SchemaDbInfo
    {
        public string Name { get; set; }

        public decimal Version { get; set; }
    }
}
