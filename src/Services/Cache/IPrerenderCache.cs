using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.Cache
{
    /// <summary>
    /// Provides better control over render cache. Render is done only once with result shared between all users.
    /// </summary>
    [Obsolete("Use ASP.NET prerender cache.", true)]
    public interface IPrerenderCache
    {
        /// <summary>
        /// The factory runs only once per key; later calls get the cached result.
        /// </summary>
        Task<TResult> GetOrAdd<TResult>(string key, Func<Task<TResult>> factory);
        string Serialize();
    }
}
