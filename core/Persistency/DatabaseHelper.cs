using System.Collections.Generic;
using System.Linq;

namespace Elvavex.Persistency
{
    public class DatabaseHelper : IDatabaseHelper
    {
        /// <summary>
        /// Static: steps are added from a throwaway service provider at startup.
        /// </summary>
        private static readonly Dictionary<string, List<SystemFieldsAddVersionUpgrade>> upgrades = new Dictionary<string, List<SystemFieldsAddVersionUpgrade>>();

        /// <summary>
        /// A step with the same versions as a stored one is not added again.
        /// </summary>
        public void AddSchemaUpgrade(string schemaName, SystemFieldsAddVersionUpgrade upgrade)
        {
            lock (upgrades)
            {
                if (!upgrades.TryGetValue(schemaName, out var list))
                    upgrades[schemaName] = list = new List<SystemFieldsAddVersionUpgrade>();
                if (!list.Any(it => it.FromVersion == upgrade.FromVersion && it.ToVersion == upgrade.ToVersion))
                    list.Add(upgrade);
            }
        }

        public IEnumerable<SystemFieldsAddVersionUpgrade> GetSchemaUpgrades(string schemaName)
        {
            lock (upgrades)
            {
                return upgrades.TryGetValue(schemaName, out var list) ? list.OrderBy(it => it.FromVersion).ToList() : new List<SystemFieldsAddVersionUpgrade>();
            }
        }
    }
}
