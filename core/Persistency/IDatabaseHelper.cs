using System.Collections.Generic;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Keeps the schema upgrade steps that RepositoryService.CheckSchema applies.
    /// </summary>
    public interface IDatabaseHelper
    {
        void AddSchemaUpgrade(string schemaName, SystemFieldsAddVersionUpgrade upgrade);

        /// <summary>
        /// The steps of the schema, by FromVersion.
        /// </summary>
        IEnumerable<SystemFieldsAddVersionUpgrade> GetSchemaUpgrades(string schemaName);
    }
}
