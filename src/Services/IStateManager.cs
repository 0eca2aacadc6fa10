/*
 * Single access point for request state: typed cookie get, set and delete by key, typed session
 * values, the current request info, keyed locks, an after-render hook, and flags telling whether
 * state is loaded and whether rendering is a prerender.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Elvavex.Web.Services;

public interface IStateManager
{
    bool StateLoaded { get; }

    Task<T> GetCookieAsync<T>(string key, T nullValue = default,  bool throwIfJSError = false);

    Task SetCookieAsync<T>(string key, T value, Action<CookieOptions> changeOptions = null);

    Task DeleteCookieAsync(string key);

    FrontRequestInfo GetRequestState();

    Task<T> GetSessionAsync<T>(string sessionKey, T nullValue);

    Task SetSessionAsync<T>(string sessionKey, T sessionValue);

    Task AfterRenderAsync(bool firstRender);

    /// <summary>
    /// A timeout of -1 is the usual .NET value for waiting without limit; each lock is meant to be
    /// released through UnlockKey with the same key.
    /// </summary>
    Task LockKeyAsync(string key, CancellationToken cancelationToken, int timeout = -1);
    void UnlockKey(string key);

    bool IsPreRendering { get; }
}
