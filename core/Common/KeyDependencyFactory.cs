using System.Collections.Generic;
using System.Linq;

namespace Elvavex.Common
{
    /// <summary>
    /// Picks one of the registered services by key.
    /// </summary>
    public class KeyDependencyFactory<TService, TKey> where TService : IKeyService<TKey>
    {
        IEnumerable<TService> services;

        public KeyDependencyFactory(IEnumerable<TService> services)
        {
            this.services = services;
        }

        /// <summary>
        /// The service matching the key with the highest Priority, or null.
        /// </summary>
        public TService GetKeyService(TKey key)
        {
            return services
                .Where(it => it.CompareKey(key) == 0)
                .OrderByDescending(it => it.Priority)
                .FirstOrDefault();
        }
    }
}
