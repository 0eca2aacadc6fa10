/*
 * Builds a cache-backed DistributedSession and stores it in the shared DistributedSessionHolder.
 * It does this only while the holder has no session yet. CheckSessionAsync takes the session id
 * from the request cookie, creating one if needed, and starts loading without waiting.
 * SetSessionAsync uses a key it is given and waits for the load to finish.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Session;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Web.Helpers;

namespace Elvavex.Web.Services.State
{
    public class DistributedSessionCreator
    {
        DistributedSessionHolder holder;
        IDistributedCache cache;
        ILoggerFactory logger;

        /// <summary>
        /// Holds the load started by CheckSessionAsync so that it stays referenced after that
        /// method returns.
        /// </summary>
        Task loadTask = null;

        public DistributedSessionCreator(DistributedSessionHolder holder, IDistributedCache cache, ILoggerFactory logger)
        {
            this.holder = holder;
            this.cache = cache;
            this.logger = logger;
        }

        public async Task SetSessionAsync(string key)
        {
            if (holder.Session == null)
                await updateHolder(false, key);

        }
        internal async Task CheckSessionAsync(HttpContext httpContext)
        {
            // Yielding first lets the caller continue before the cookie lookup and session
            // creation run.
            await Task.Yield();
            if (holder.Session == null)
            {

               var id = SessionHelpers.GetOrCreateSessionCookie(httpContext, out var isNewSessionKey);

                
                // holder.Session is assigned before this returns; the load is not awaited here, so
                // LoadAsync may finish later.
                loadTask = updateHolder(isNewSessionKey, id);

            }
            
        }

        async Task updateHolder(bool isNewSessionKey, string id)
        {
            // The idle timeout and the I/O timeout both come from the SessionTimeout option in
            // minutes, for example 20 gives 20 minutes for each. The establish callback always
            // returns true.
            holder.Session = new DistributedSession(cache, id, TimeSpan.FromMinutes(CoreWebHelper.options.SessionTimeout), TimeSpan.FromMinutes(CoreWebHelper.options.SessionTimeout), () => true, logger, isNewSessionKey);
            await holder.Session.LoadAsync();
        }
    }
}
