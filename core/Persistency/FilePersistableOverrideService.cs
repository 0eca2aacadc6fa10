using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Elvavex.Config;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Serves TBase records from the stored TOverride records (a host's subclass of TBase).
    /// </summary>
    public class FilePersistableOverrideService<TBase, TOverride> : IPersistableService<TBase>
        where TBase : IPersistable
        where TOverride : TBase, new()
    {
        IPersistableService<TOverride> service;
        ConfigSerializer serializer;

        public FilePersistableOverrideService(IPersistableService<TOverride> service, ConfigSerializer serializer)
        {
            this.service = service;
            this.serializer = serializer;
        }

        /// <summary>
        /// The TOverride record with the key of the TBase item; a plain TBase is copied into one.
        /// </summary>
        TOverride toOverride(TBase item)
        {
            if (item is TOverride o) return o;
            return serializer.Deserialize<TOverride>(serializer.Serialize(item));
        }

        public TBase Get(TBase dummy, bool throwIfNotExist = false) => service.Get(toOverride(dummy), throwIfNotExist);

        public IEnumerable<TBase> All(TBase filter) => service.All(toOverride(filter)).Cast<TBase>();

        public IEnumerable<TBase> All(Expression<Func<TBase, bool>> predicate)
        {
            var match = predicate.Compile();
            return service.All(it => match(it)).Cast<TBase>();
        }

        public void Save(TBase item) => service.Save(toOverride(item));

        public void Delete(TBase item) => service.Delete(toOverride(item));
    }
}
