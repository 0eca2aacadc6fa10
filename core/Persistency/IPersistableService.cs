using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Loads and stores records of one type.
    /// </summary>
    public interface IPersistableService<T>
    {
        /// <summary>
        /// The stored record matching the dummy's key, or null.
        /// </summary>
        T Get(T dummy, bool throwIfNotExist = false);

        /// <summary>
        /// The records matching the filter: UUID "*" lists all, SiteName picks the site.
        /// </summary>
        IEnumerable<T> All(T filter);

        IEnumerable<T> All(Expression<Func<T, bool>> predicate);

        void Save(T item);

        /// <summary>
        /// Removes the stored record (PersistableHelper.DeleteDescendant).
        /// </summary>
        void Delete(T item);
    }
}
