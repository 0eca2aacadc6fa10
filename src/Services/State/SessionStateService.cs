/*
 * Reads and writes session values through ISession. It uses the DistributedSession in the shared
 * holder when there is one and otherwise the current HttpContext's session. Values are converted
 * by SessionHelpers. Writes to a DistributedSession are committed straight away so they reach the
 * distributed cache. The synchronous SetValue blocks until that asynchronous write has finished.
 */
using Elvavex.Helpers;
using Elvavex.Web.Helpers;
using Microsoft.AspNetCore.Http;
using System;

namespace Elvavex.Web.Services.State
{
    public class SessionStateService
    {
        const string SESSION_KEYS_LIST = "SESSION_KEYS_LIST";

        private IHttpContextAccessor contextAccessor;
        private DistributedSessionHolder distributedSession;

        public SessionStateService(IHttpContextAccessor contextAccessor, DistributedSessionHolder distributedSession)
        {
            this.contextAccessor = contextAccessor;
            this.distributedSession = distributedSession;
        }

        public string GetSessionKey()
        {
            bool isNewSessionKey = false;
            // May create the session cookie; the flag saying whether the key is new is discarded.
            return SessionHelpers.GetOrCreateSessionCookie(contextAccessor.HttpContext, out isNewSessionKey);
        }

        /// <summary>
        /// True when either session source exists, the same sources getSession checks, so a true
        /// result means getSession will not throw.
        /// </summary>
        public bool IsAvaible() => distributedSession.Session != null || contextAccessor?.HttpContext?.Session != null;

        /// <summary>
        /// The holder's session wins over the HttpContext session. Each missing link in the
        /// fallback chain throws ArgumentNullException naming that link.
        /// </summary>
        protected virtual ISession getSession()
        {
            if (distributedSession.Session != null) return distributedSession.Session;
            if (contextAccessor == null) throw new ArgumentNullException("contextAccessor");
            if (contextAccessor.HttpContext == null) throw new ArgumentNullException("contextAccessor.HttpContext");
            if (contextAccessor.HttpContext.Session == null) throw new ArgumentNullException("contextAccessor.HttpContext.Session");
            return contextAccessor.HttpContext.Session;
        }

        internal System.Collections.Generic.IEnumerable<string> GetAllKeys()
        {
            var session = getSession();
            return session?.Keys;
        }

        public void SetValue<T>(string key, T value)
        {
            // Blocks the calling thread until the value is written and, for a DistributedSession,
            // committed.
            AsyncHelper.RunSync(SetValueAsync(key, value));
            
        }

        /// <summary>
        /// Сохраняет значение в сессию
        /// </summary>
        public async virtual System.Threading.Tasks.Task SetValueAsync<T>(string key, T value)
        {
            var session = getSession();
            SessionHelpers.SetValue(session, key, value);
            // Only a DistributedSession is committed here; any other ISession is left to commit in
            // its own way.
            if (session is Microsoft.AspNetCore.Session.DistributedSession distributedSession)
                await distributedSession.CommitAsync();


           

        }

        public virtual T GetValue<T>(string key, T nullValue = default(T))
        {


            // nullValue is passed to SessionHelpers as the fallback for the read.
            return SessionHelpers.GetValue(getSession(), key, nullValue);
        }

        internal string GetRawValue(string key)
        {
            var session = getSession();
            if (session == null) return "{ \"Error\" : \"Session is null\" }";
            // GetString returns null when the key is not in the session.
            return session.GetString(key);
        }
    }
}
