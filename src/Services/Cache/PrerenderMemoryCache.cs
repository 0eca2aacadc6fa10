/*
 * Marked obsolete as an error, so any use of the type fails to compile. Before the response
 * starts, it runs each factory and keeps the result in a dictionary held in IMemoryCache under one
 * fixed key. Once the response has started, it loads that dictionary once and hands each value out
 * a single time, falling back to the factory.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.Web.Services.Cache;

[Obsolete("Use ASP.NET prerender cache.", true)]
public class PrerenderMemoryCache : IPrerenderCache
{
    public Dictionary<string, object> Items { get; set; } = new Dictionary<string, object>();
    private IMemoryCache cache;
    private IHttpContextAccessor httpContextAccessor;
    public const string PRERENDERCACHE_KEY = "PRERENDERCACHE_KEY";
    private bool _isLoaded = false;

    public PrerenderMemoryCache(IMemoryCache cache, IHttpContextAccessor httpContextAccessor)
    {
        this.cache = cache;
        this.httpContextAccessor = httpContextAccessor;
    }
    public async Task<TResult> GetOrAdd<TResult>(string key, Func<Task<TResult>> factory)
    {
        if(!httpContextAccessor.HttpContext.Response.HasStarted)
        {
            var res = await factory();
            Items[key] = res;

            cache.Set(PRERENDERCACHE_KEY, Items);
            return res;
        }
        try
        {
            if(!_isLoaded)
            {
                Items = cache.Get<Dictionary<string, object>>(PRERENDERCACHE_KEY) ?? Items;
                _isLoaded = true;
            }

            // Remove means a second request for the same key calls the factory; a wrong type
            // throws in the cast and is logged.
            if (Items.Remove(key, out var r))
                return (TResult)r;
        }
        catch (Exception ex)
        {
            Helpers.ExceptionHelper.LogException<Services.PrerenderCacheInHtml>(ex);
        }

        return await factory();
    }

    public string Serialize() => System.Text.Json.JsonSerializer.Serialize(Items);
}
