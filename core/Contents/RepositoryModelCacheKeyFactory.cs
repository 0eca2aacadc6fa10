using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Elvavex.Contents
{
    /// <summary>
    /// Caches one RepositoryDbContext model per set of registered content types.
    /// </summary>
    internal class RepositoryModelCacheKeyFactory : IModelCacheKeyFactory
    {
        public object Create(DbContext context, bool designTime)
        {
            return (context.GetType(), ((RepositoryDbContext)context).ModelKey, designTime);
        }
    }
}
