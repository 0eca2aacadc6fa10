using Elvavex.Contents;

namespace Elvavex.Persistency
{
    /// <summary>
    /// A schema upgrade step from one version to the next: it adds the system field columns
    /// (folder, parent, Published, times, UserId) the schema's table lacks.
    /// </summary>
    public class SystemFieldsAddVersionUpgrade
    {
        public SystemFieldsAddVersionUpgrade(int fromVersion, int toVersion)
        {
            FromVersion = fromVersion;
            ToVersion = toVersion;
        }

        public int FromVersion { get; }

        public int ToVersion { get; }

        public virtual void Upgrade(RepositoryDbContext context, Schema schema)
        {
            // The table is built from the content type's model, which holds the system fields, so
            // adding the missing columns adds them.
            context.InitializeSchema(schema);
        }
    }
}
