/*
 * Keeps per-user state for Blazor components across the prerender and interactive phases. Cookies
 * are read from the request and written to the response while the response has not started; after
 * that, reads can fall back to JavascriptService and writes always go through it. Session values
 * go to ProtectedLocalStorage. During prerendering they are held in PrerenderKeys until
 * AfterRenderAsync copies them to storage, sets StateLoaded and publishes StateLoadedEvent.
 * Session reads and writes for one key are serialized by a per-key SemaphoreSlim, kept in a map
 * that LockKeyAsync and UnlockKey share.
 */
using Elvavex.Helpers;
using Elvavex.Web.EventBus;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using static Elvavex.Helpers.AsyncHelper;
using System.Threading;
using Elvavex.Web.Services.State;

namespace Elvavex.Web.Services.State
{
    /// <summary>
    /// Empty marker event, published by AfterRenderAsync once the values held during prerendering
    /// have been written to local storage.
    /// </summary>
    public class StateLoadedEvent
    {

    }

    public class DefaultStateManager : IStateManager
    {

#pragma warning disable
        [Obsolete("Use FronReqestInfo", true)]
        public class CachedState
        {
            public RequestState RequestState { get; set; }
        }
#pragma warning restore
        static public int RetryCount = 100;
        static public int RetrySleep = 50;
        static public string MembershipClaimType = "membership";
        /// <summary>
        /// Name of the cookie that carries the per-browser state key read or created by
        /// GetStateKey.
        /// </summary>
        private const string COOKIE_NAME = "DEV_STATEMGR";
        static public int StateMaxExpiration = 60;

        internal String Cookie { get; set; }

        IMemoryCache cache;
        IHttpContextAccessor contextAccessor;
        AuthenticationStateProvider authenticationStateProvider;
        ProtectedLocalStorage protectedLocalStorage;
        IScopedEventBus eventAggregator;
        JavascriptService javascriptService;
        FrontRequestInfoService frontRequestInfoService;
        /// <summary>
        /// True when there is no HttpContext or its response has not started. With a null
        /// HttpContext the chain yields false, which is negated to true.
        /// </summary>
        public bool IsPreRendering => !(contextAccessor?.HttpContext?.Response?.HasStarted ?? false);
        #region StateLoaded

        public bool StateLoaded { get; private set; } = false;
        /// <summary>
        /// Session values written while prerendering, keyed "L_" plus the session key, kept until
        /// AfterRenderAsync moves them to local storage.
        /// </summary>
        internal Dictionary<string, object> PrerenderKeys { get; } = new();

        #endregion

        public DefaultStateManager(
          IMemoryCache cache,
          IHttpContextAccessor contextAccessor,
          AuthenticationStateProvider authenticationStateProvider,
          ProtectedLocalStorage protectedLocalStorage,
          IScopedEventBus eventAggregator,
          JavascriptService javascriptService,
          FrontRequestInfoService frontRequestInfoService
          )
        {
            this.cache = cache;
            this.contextAccessor = contextAccessor;
            this.authenticationStateProvider = authenticationStateProvider;
            this.protectedLocalStorage = protectedLocalStorage;
            this.eventAggregator = eventAggregator;
            this.javascriptService = javascriptService;
            this.frontRequestInfoService = frontRequestInfoService;
        }

        /// <summary>
        /// Returns the browser's existing key, or makes a new GUID and appends it as a response
        /// cookie. The new value is not added to Request.Cookies, so the cookie is present only on
        /// later requests.
        /// </summary>
        public static string GetStateKey(HttpContext httpContext)
        {
            string cookie = httpContext.Request.Cookies[COOKIE_NAME];
            if (string.IsNullOrEmpty(cookie))
            {
                cookie = Guid.NewGuid().ToString();
                httpContext.Response.Cookies.Append(COOKIE_NAME, cookie);
            }
            return cookie;
        }


        public async Task<T> GetCookieAsync<T>(string key, T nullValue = default(T), bool throwIfJSFail = false)
        {
            // Lookup order: parsed request cookies, then the raw Cookie header, then the browser
            // through JavaScript.
            var value = contextAccessor.HttpContext?.Request?.Cookies[key];
            if (string.IsNullOrEmpty(value))
            {
                value = contextAccessor.HttpContext?.Request?.Headers[HeaderNames.Cookie]
                    .Where(it => it.StartsWith(key + "="))
                    .Select(it => it.Substring(key.Length + 1))
                    .FirstOrDefault();
                if (string.IsNullOrEmpty(value))
                {
                    // Handles a header where the key is not first. For example "a=1; theme=dark"
                    // with key "theme" is split on ';', pieces without '=' are dropped, names are
                    // trimmed, and the map is queried for "theme", giving "dark".
                    value = contextAccessor.HttpContext?.Request?.Headers[HeaderNames.Cookie]
                        .Where(it => it.Contains("; " + key + "="))
                        .FirstOrDefault();

                    if (!string.IsNullOrEmpty(value))
                        value = value
                            .Trim().TrimEnd(';')
                            .Split(";")
                            .Select(it =>
                            {
                                var n = it.IndexOf("=");
                                return n < 0 ? null : new { key = it.Substring(0, n), value = it.Substring(n + 1) };
                            })
                            .Where(it => it != null)
                            .ToDictionary(it => it.key.Trim(), it => it.value)
                            .GetValue<string>(key, null);
                }
            }

            try
            {
                // JavaScript is tried only for a null value and only once the response has
                // started. A JS failure is swallowed unless throwIfJSFail is set.
                if (value == null && !IsPreRendering)
                    value = await javascriptService.GetCookieAsync(key);
            }
            catch
            {
                if (throwIfJSFail)
                    throw;
            }

            if (string.IsNullOrEmpty(value))
                return nullValue;

            // Strings come back raw; any other type is read as JSON, so SetCookieAsync and this
            // method must agree on T.
            if (typeof(T) == typeof(string))
                return (T)(object)value;

            return System.Text.Json.JsonSerializer.Deserialize<T>(value);
        }

        public async Task SetCookieAsync<T>(string key, T value, Action<CookieOptions> changeOptions = null)
        {
            // Defaults are SameSite Strict and a 30-day lifetime; changeOptions runs after them
            // and can override either.
            var opts = new CookieOptions { SameSite = Microsoft.AspNetCore.Http.SameSiteMode.Strict, MaxAge = TimeSpan.FromDays(30) };
            changeOptions?.Invoke(opts);
            string val = typeof(T) == typeof(string) ? (string)(object)value : System.Text.Json.JsonSerializer.Serialize(value);

            // Once the response has started its headers are sent, so the cookie can only be set
            // through JavaScript.
            if (!IsPreRendering)
                await javascriptService.SetCookie(key, val, opts);
            else
                contextAccessor.HttpContext.Response.Cookies.Append(key, val, opts);
        }

        public async Task DeleteCookieAsync(string key)
        {
            if (!IsPreRendering)
                await javascriptService.DeleteCookieAsync(key);
            else
                contextAccessor.HttpContext.Response.Cookies.Delete(key);
        }

        public async Task<T> GetSessionAsync<T>(string sessionKey, T nullValue)
        {
            // The lock is not reentrant: calling SetSessionAsync or GetSessionAsync for the same
            // key inside this block would wait forever.
            using (await lockKeyAsync(sessionKey))
            {

                // While prerendering, only values set earlier in the same prerender are visible;
                // storage is not read.
                if (IsPreRendering)
                    return PrerenderKeys.GetValue<T>("L_" + sessionKey, nullValue);


                try
                {
                    var r = await protectedLocalStorage.GetAsync<T>(sessionKey);
                    return r.Success ? r.Value : nullValue;
                }
                catch (CryptographicException cex)
                {
                    cex.ToString();
                    // A stored value that can no longer be unprotected is deleted, so later reads
                    // return nullValue without throwing again.
                    await protectedLocalStorage.DeleteAsync(sessionKey);
                    return nullValue;
                }
                catch (Exception ex)
                {
                    LogHelper.LogException<DefaultStateManager>(ex);
                    return nullValue;
                }
            }
        }

        public virtual async Task SetSessionAsync<T>(string sessionKey, T sessionValue)
        {
            using (await lockKeyAsync(sessionKey))
            {
                if (IsPreRendering)
                {
                    PrerenderKeys.SetValue("L_" + sessionKey, sessionValue);
                    return;
                }

                // Not wrapped in try/catch, so storage failures reach the caller, unlike in
                // GetSessionAsync.
                await protectedLocalStorage.SetAsync(sessionKey, sessionValue);
            }
        }

        public async Task AfterRenderAsync(bool firstRender)
        {
            // Runs its body once per instance: later calls return here.
            if (StateLoaded)
                return;

            // Stored under the session key without the "L_" prefix, where GetSessionAsync reads it.
            foreach (var kvp in PrerenderKeys)
            {
                await protectedLocalStorage.SetAsync(kvp.Key.Substring("L_".Length), kvp.Value);
            }

            // StateLoaded is set and the map cleared before publishing, so handlers see the loaded
            // state and later writes go straight to storage.
            StateLoaded = true;
            PrerenderKeys.Clear();
            await eventAggregator.PublishAsync(new StateLoadedEvent());
        }

        /// <summary>
        /// Maps each locked key to its SemaphoreSlim(1,1). Every access is inside lock(lockedKeys);
        /// the map is shared by LockKeyAsync, UnlockKey and lockKeyAsync.
        /// </summary>
        Dictionary<string, SemaphoreSlim> lockedKeys = new Dictionary<string, SemaphoreSlim>();
        /// <summary>
        /// Waits up to timeout milliseconds, where -1 means no limit. On timeout TimeoutException is
        /// thrown; the key's entry is removed only when nobody holds it. UnlockKey releases the entry
        /// and removes it when no waiter took it. The wait starts under the map's lock, so an entry
        /// being removed has no waiter.
        /// </summary>
        public async Task LockKeyAsync(string key, CancellationToken cancelationToken, int timeout = -1)
        {
            // Returns no handle; a successful wait must be paired with UnlockKey(key).
            SemaphoreSlim semaphore;
            Task<bool> wait;
            lock (lockedKeys)
            {
                if (!lockedKeys.TryGetValue(key, out semaphore))
                {
                    semaphore = new SemaphoreSlim(1, 1);
                    lockedKeys.Add(key, semaphore);
                }
                wait = semaphore.WaitAsync(timeout, cancelationToken);
            }
            if (!await wait)
            {
                lock (lockedKeys)
                {
                    // The identity check keeps this from removing a newer semaphore that another
                    // caller registered for the same key.
                    if (semaphore.CurrentCount == 1 && lockedKeys.GetValueOrDefault(key) == semaphore)
                        lockedKeys.Remove(key);
                }

                throw new TimeoutException();
            }

        }

        public void UnlockKey(string key)
        {
            lock (lockedKeys)
            {
                if (lockedKeys.ContainsKey(key))
                {
                    lockedKeys[key].Release();
                    // A count of 1 after Release means no waiter took the slot, so the entry is
                    // dropped and the map stays small.
                    if (lockedKeys[key].CurrentCount == 1)
                        lockedKeys.Remove(key);

                }
            }
        }
        /// <summary>
        /// Every call waits on the key's semaphore, created by the first, and releases it on
        /// Dispose through UnlockKey.
        /// </summary>
        async Task<AsyncLocker> lockKeyAsync(string key)
        {
            SemaphoreSlim semaphore;
            Task wait;
            lock (lockedKeys)
            {
                if (!lockedKeys.TryGetValue(key, out semaphore))
                {
                    semaphore = new SemaphoreSlim(1, 1);
                    lockedKeys.Add(key, semaphore);
                }
                wait = semaphore.WaitAsync();
            }

            await wait;
            // The semaphore is released through UnlockKey when the returned locker is disposed, so
            // using blocks free the key even when they throw.
            return new asyncLocker(semaphore, () => UnlockKey(key));
        }

        /// <summary>
        /// Delegates to FrontRequestInfoService; this class keeps no request state of its own.
        /// </summary>
        public FrontRequestInfo GetRequestState() => frontRequestInfoService.GetState();

        /// <summary>
        /// Locker returned by lockKeyAsync; it is created already locked, and Dispose runs the
        /// release callback.
        /// </summary>
        class asyncLocker : AsyncLocker
        {
            Action onRelease;
            public asyncLocker(SemaphoreSlim semaphore, Action onRelease)
            {
                this.semaphore = semaphore;
                this.isLocked = true;
                this.canLock = false;
                this.canRelease = false;
                this.onRelease = onRelease;
            }
            public override void Dispose() => onRelease?.Invoke();
        }


    }
}
