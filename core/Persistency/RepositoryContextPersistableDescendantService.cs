using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Elvavex.Contents;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Stores content of type B through its replacing subtype T: rows are read as T.
    /// </summary>
    public class RepositoryContextPersistableDescendantService<B, T> : IPersistableService<B>
        where B : ContentBase
        where T : B
    {
        public virtual B Get(B dummy, bool throwIfNotExist = false)
        {
            using (var ctx = RepositoryDbContext.Create(dummy.Repository ?? "base"))
            {
                var item = ctx.GetByUUID<T>(dummy.UUID);
                if (item == null)
                {
                    if (throwIfNotExist)
                        throw new Exception($"{typeof(T).Name} '{dummy.UUID}' not found in repository '{ctx.RepositoryName}'.");
                    return null;
                }
                item.Init(dummy);
                return item;
            }
        }

        /// <summary>
        /// All rows of the filter's repository when its UUID is empty or "*", else the row with that
        /// UUID.
        /// </summary>
        public virtual IEnumerable<B> All(B filter)
        {
            using (var ctx = RepositoryDbContext.Create(filter.Repository ?? "base"))
            {
                IQueryable<T> query = ctx.Set<T>();
                if (!string.IsNullOrEmpty(filter.UUID) && filter.UUID != "*")
                    query = query.Where(it => it.UUID == filter.UUID);
                return query.ToList();
            }
        }

        /// <summary>
        /// The matching rows of the repository a new T belongs to.
        /// </summary>
        public virtual IEnumerable<B> All(Expression<Func<B, bool>> predicate)
        {
            using (var ctx = RepositoryDbContext.Create(ContentBase.Create<T>().Repository ?? "base"))
            {
                IQueryable<B> query = ctx.Set<T>();
                return query.Where(predicate).ToList();
            }
        }

        public virtual void Save(B item)
        {
            using (var ctx = RepositoryDbContext.Create(item.Repository ?? "base"))
            {
                ctx.Save(item);
            }
        }

        public virtual void Delete(B item)
        {
            using (var ctx = RepositoryDbContext.Create(item.Repository ?? "base"))
            {
                var row = ctx.GetByUUID<T>(item.UUID);
                if (row != null)
                {
                    ctx.Remove(row);
                    ctx.SaveChanges();
                }
            }
        }
    }
}
