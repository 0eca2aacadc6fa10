/*
 * Wraps Blazor JS interop calls with existence checks, timeouts and error handling. CheckIsDefined
 * polls JsTypeOfAsync every 100 ms until the path is defined or the wait runs out. The WithCheck
 * and IfExist variants call it before invoking, and IfExist uses a 10 ms wait, so it is close to a
 * single check. The void variants log exceptions and swallow them unless asked to rethrow. The
 * cookie, redirect, reload and render helpers are thin calls to named browser functions.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Elvavex.Web.Helpers;
using System;
using System.Text.Json;
using System.Threading;

namespace Elvavex.Web.Services
{
    public class JavascriptService
    {
        /// <summary>
        /// Milliseconds used as the interop timeout and the default existence wait; it is static,
        /// so a change applies to all instances.
        /// </summary>
        public static double WaitForScriptDefaultTimeout = 5000;
        public IJSRuntime jsRuntime { get; private set; }
        public JavascriptService(IJSRuntime jsRuntime, ILogger<JavascriptService> logger)
        {
            this.jsRuntime = jsRuntime;
            this.logger = logger;
        }
        /// <summary>
        /// With timeToWait 0 the deadline is already past after the first check, so an undefined
        /// path returns false after one try. With 500 ms there are about five or six tries, each
        /// also writing a console.debug line.
        /// </summary>
        public async Task<bool> CheckIsDefined(string variable, double timeToWait=0)
        {
            try
            {
                DateTime retryDate = DateTime.Now.AddMilliseconds(timeToWait);
                int retry = 0;
                while (true)
                {
                    string def = await JsTypeOfAsync(variable);
                    await jsRuntime.InvokeVoidAsync("console.debug", $"Checking variable '{variable}'. Def: '{def}' Retry: {retry} timeout: {timeToWait}ms");
                    // Any typeof result other than "undefined" counts as defined, including
                    // "object" for a null value.
                    if (def != UndefinedType) return true;
                    if (DateTime.Now>retryDate)
                    {
                        var exx = new Exception($"Variable '{variable}' is not defined! Def: '{def}' Retry: {retry} timeout: {timeToWait}ms");
                        await jsRuntime.InvokeVoidAsync("console.debug", exx.Message);
                        ExceptionHelper.LogException<JavascriptService>(exx);
                        return false;
                    }
                    retry++;
                    await Task.Delay(100);
                }
            }
            catch(TaskCanceledException)
            {
                return false;
            }
            catch (JSDisconnectedException)
            {
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException<JavascriptService>(ex, "Error get variable definition of '"+variable+"': " +ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Checks each prefix of the dotted path. For "a.b.c" it evaluates typeof(a), then
        /// typeof(a.b), then typeof(a.b.c), and stops at the first "undefined".
        /// </summary>
        public async Task<string> JsTypeOfAsync(string variable)
        {
            // The path is pasted unchanged into eval text, so it must be a valid JS expression.
            // Checking each prefix avoids the TypeError that typeof(a.b) throws when a is
            // undefined.
            var vars = variable.Split('.');
            string v = "";
            string? def = null;
            for (int i = 0; i < vars.Length; i++)
            {
                v += (string.IsNullOrEmpty(v) ? "" : ".") + vars[i];
                def = await jsRuntime.InvokeAsync<string>("window.eval", TimeSpan.FromMilliseconds(WaitForScriptDefaultTimeout), ["typeof(" + v + ")"]);
                if (def == UndefinedType) return def;
            }
            // When no prefix is undefined, this is the typeof of the full path.
            return def;
        }
        public const string UndefinedType = "undefined";
        public async Task<T?> InvokeWithCheckAsync<T>(string jsScript, double? timeout, params object[] pars)
        {
            // Missing functions raise an exception here instead of the interop error.
            if (!await CheckIsDefined(jsScript, timeout ?? WaitForScriptDefaultTimeout))
                throw new System.Exception("Script '" + jsScript + "' is not definded.");
            return await InvokeWithTimeoutAsync<T>(jsScript, timeout, pars);
        }
        public async Task<T?> InvokeIfExistAsync<T>(string jsScript, params object[] pars)
        {
            // If the function is missing, the result is default(T), which is null for reference
            // types.
            if (await CheckIsDefined(jsScript, 10)) return await InvokeAsync<T>(jsScript, pars);
            return default(T);
        }
        public async Task InvokeVoidIfExistAsync(string jsScript, bool throwException, params object[] pars)
        {
            if (await CheckIsDefined(jsScript, 10)) await InvokeVoidAsync(jsScript, throwException, pars);
        }
        public async Task<T?> InvokeWithTimeoutAsync<T>(string jsScript, double? timeout, params object[] pars)
        {
            try
            {
                // A null timeout means the default 5000 ms; errors are logged and rethrown.
                return await jsRuntime.InvokeAsync<T>(jsScript, TimeSpan.FromMilliseconds(timeout ?? WaitForScriptDefaultTimeout), pars);
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException<JavascriptService>(ex);
                throw;
            }
        }
        public Task<T?> InvokeAsync<T>(string jsScript, params object[] pars)
        {
            return InvokeWithTimeoutAsync<T>(jsScript, null, pars);
        }
        public async Task InvokeVoidWithCheckAsync(string jsScript, double? timeout, bool throwError, params object[] pars)
        {
            try
            {
                // An undefined function is skipped silently; errors from the check or the call
                // reach the caller only when throwError is set.
                if (await CheckIsDefined(jsScript, timeout ?? WaitForScriptDefaultTimeout))
                    await InvokeVoidWithTimeoutAsync(jsScript, timeout, throwError, pars);
            }
            catch (System.Exception)
            {
                if (throwError) throw;
            }
        }
        public async Task InvokeVoidWithTimeoutAsync(string jsScript, double? timeout, bool throwException, params object[] pars)
        {
            try
            {
                // Unlike InvokeWithTimeoutAsync, a null timeout here means no timeout at all, and
                // the ?? fallback in the else branch is never used.
                if(timeout == null)
                    await jsRuntime.InvokeVoidAsync(jsScript, CancellationToken.None, pars);
                else
                await jsRuntime.InvokeVoidAsync(jsScript, TimeSpan.FromMilliseconds(timeout ?? WaitForScriptDefaultTimeout), pars);
            }
            catch(TaskCanceledException tex)
            {
                // Cancellations are always logged, whether or not they are rethrown.
                ExceptionHelper.LogException<JavascriptService>(tex);
                if (throwException) throw;
            }
            catch (Exception ex)
            {
                // Other failures are logged only when they will be rethrown or Debug logging is
                // enabled.
                if (throwException || logger.IsEnabled(LogLevel.Debug)) 
                    ExceptionHelper.LogException<JavascriptService>(ex);
                if (throwException) throw;
            }
        }
        public Task InvokeVoidAsync(string jsScript, bool throwError, params object[] pars)
        {
            return InvokeVoidWithTimeoutAsync(jsScript, null, throwError, pars); ;
        }
        private ILogger<JavascriptService> logger;
        public Task AfterComponentRender(string componentName, string moduleKey = null)
        {
            // Waits up to the default timeout for webTools.afterRender to appear, and never
            // throws.
            return InvokeVoidWithCheckAsync("webTools.afterRender", null, false, componentName, moduleKey);
        }
        public Task RedirectTo(string url, string? target=null)
        {
            return InvokeVoidAsync("webTools.redirectTo", true, url, target);
        }
        public Task ReloadPage()
        {
            return InvokeVoidAsync("window.location.reload", true);
        }
        public virtual Task<string?> GetCookieAsync(string key)
        {
            return InvokeWithCheckAsync<string?>("webTools.Cookies.getCookie", null, key);
        }
        /// <summary>
        /// Converts server-side cookie options to a plain object for the JS helper: a null MaxAge
        /// becomes 0, so a 1.5-hour MaxAge becomes 5400 seconds. Path defaults to "/" and SameSite
        /// to Unspecified.
        /// </summary>
        private object convertCookieOpts(Microsoft.AspNetCore.Http.CookieOptions? opts)
        {
            return new
            {
                Path = opts?.Path ?? "/",
                MaxAge = (int)(opts?.MaxAge?.TotalSeconds ?? 0),
                SameSite = opts?.SameSite ?? Microsoft.AspNetCore.Http.SameSiteMode.Unspecified
            };
        }
        public virtual Task SetCookie(string key, string val, Microsoft.AspNetCore.Http.CookieOptions? opts)
        {
            return InvokeVoidAsync("webTools.Cookies.setCookie", true, key, val, convertCookieOpts(opts));
        }
        public virtual Task DeleteCookieAsync(string key, Microsoft.AspNetCore.Http.CookieOptions? opts)
        {
            return InvokeVoidAsync("webTools.Cookies.deleteCookie", true, key, convertCookieOpts(opts));
        }
        public virtual Task DeleteCookieAsync(string key)
        {
            // Passes only Path, without MaxAge or SameSite.
            return InvokeVoidAsync("webTools.Cookies.deleteCookie", true, key, new
            {
                Path = "/",
            });
        }
        public virtual Task RerunAppload()
        {
            return InvokeVoidIfExistAsync("appInit.resetAndRun", false);
        }
    }
}
