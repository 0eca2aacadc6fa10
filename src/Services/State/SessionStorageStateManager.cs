/*
 * Keeps state of type T in protected browser session storage, with the shared memory cache as a
 * 30-second fallback. Until AfterRenderAsync enables storage, reads return a cached value or the
 * initial state, and writes go only to the cache. After that, storage is read and written, and a
 * write that throws leaves retrySet on so a later GetStateAsync retries it. Changes are announced
 * to OnStateChanged handlers and published as a StateChangeEvent unless RunWithNotify has
 * suppressed them. The instance registers with BlazorRenderDependService on construction and
 * removes itself on Dispose.
 */
using System.Diagnostics.CodeAnalysis;

using Elvavex.Web.EventBus;

using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.Web.Services.State;

public class SessionStorageStateManager<T> : IStateManager_old<T>, IBlazorRenderDepend, IDisposable where T : class, new()
{
    private const string KEY_PREFIX = "BSSM";
    private const int CACHE_EXPIRATION_SECONDS = 30;
    private string stateKey;
    private T scopedState = null;
    private ProtectedSessionStorage sessionStorage;
    private IMemoryCache cache;
    private IStateOption<T> options;
    private BlazorRenderDependService blazorRenderDependService;
    private IScopedEventBus eventBus;
    private SessionStateService session;
    private bool retrySet = false;
    public virtual bool StateLoaded { get; protected set; } = false;
    private bool storageEnabled = false;
    protected bool notifyDisabled = false;

    [RequiresUnreferencedCode("Tato metoda využívá reflexi k deserializaci JSON.")]
    [RequiresDynamicCode("Tato metoda může při běhu generovat kód na míru pomocí reflexe.")]
    public SessionStorageStateManager(ProtectedSessionStorage sessionStorage, IMemoryCache cache, IServiceProvider serviceProvider, BlazorRenderDependService blazorRenderDependService,IScopedEventBus eventBus)
    {
        this.cache = cache;
        this.sessionStorage = sessionStorage;
        options = serviceProvider.GetService<IStateOption<T>>();
        this.blazorRenderDependService = blazorRenderDependService;
        blazorRenderDependService.Register(this);
        this.eventBus = eventBus;
        session = serviceProvider.GetService<SessionStateService>();
        // The storage key is BSSM_ followed by the option key, or by the type name when no key is
        // set; for example BSSM_CartState. Each call's own key is added after a dot.
        stateKey = KEY_PREFIX + "_" + (string.IsNullOrEmpty(options?.Key) ? typeof(T).Name : options.Key);
    }

    public T GetInitialState(string? key = null)
    {
        // Without an initial-state factory in the options, a fresh T from its parameterless
        // constructor is used.
        return options?.InitialState != null ? options.InitialState(key) : new T();
    }

    /// <summary>
    /// The memory cache is shared by the app, so its key adds the session key; one session's
    /// state never reaches another's.
    /// </summary>
    private string cacheKey(string k) => session?.IsAvaible() == true ? k + "." + session.GetSessionKey() : k;

    protected async Task saveToStorage(string? key)
    {
        var k = stateKey + "." + key;
        if (storageEnabled)
        {
            // Set before the write, so a write that throws leaves the retry pending for
            // GetStateAsync.
            retrySet = true;
            try
            {
                await sessionStorage.SetAsync(k, scopedState);
                retrySet = false;
                // Once storage holds the value, the cached copy is dropped, because GetStateAsync
                // checks the cache first and would otherwise return the older value.
                cache.Remove(cacheKey(k));
            }
            catch (NotSupportedException ex)
            {
                ex.ToString();

                // When storage cannot be used here, the value is kept in the cache for 30 seconds
                // instead.
                cache.Set(cacheKey(k), scopedState, TimeSpan.FromSeconds(CACHE_EXPIRATION_SECONDS));
            }
        }
        else
            cache.Set(cacheKey(k), scopedState, TimeSpan.FromSeconds(CACHE_EXPIRATION_SECONDS));
    }

    public virtual async Task<T> GetStateAsync(string? key = null)
    {
        var k = stateKey + "." + key;
        // Loading happens only while nothing is loaded; after that the in-memory state is returned
        // as is.
        if (scopedState == null || !StateLoaded)
        {
            // The cache is checked before storage because it holds values written before storage
            // was enabled or while writing to it failed.
            if (cache.TryGetValue(cacheKey(k), out scopedState))
            {
                StateLoaded = true;
                await notifyChange(key);
                // A write that failed earlier is retried now that the cached value has been
                // loaded.
                if (retrySet)
                    await saveToStorage(key);
            }
            else
            {
                if (storageEnabled)
                {
                    try
                    {
                        var r = await sessionStorage.GetAsync<T>(k);
                        if (r.Success)
                        {
                            scopedState = r.Value;
                            await notifyChange(key);
                        }
                        else
                            scopedState = GetInitialState(key);
                        StateLoaded = true;
                    }
                    catch (NotSupportedException ex)
                    {
                        ex.ToString();

                        // StateLoaded stays false here, so the next call tries to load again.
                        scopedState = GetInitialState(key);
                    }
                }
                else
                    scopedState = GetInitialState(key);
            }
        }
        else
        {
            if (retrySet)
                await saveToStorage(key);
        }
        return scopedState;
    }

    public async Task SetStateAsync(T state, string? key = null)
    {
        scopedState = state;
        // Marking the state loaded stops GetStateAsync from replacing it with a cached or stored
        // copy.
        StateLoaded = true;
        await saveToStorage(key);
        await notifyChange(key);
    }

    protected virtual async Task notifyChange(string? key)
    {
        if (OnStateChanged != null && !notifyDisabled)
        {
            // Handlers are awaited one at a time in subscription order; a handler that throws
            // stops the remaining handlers and the event bus publish.
            foreach (var m in OnStateChanged.GetInvocationList())
                await ((Func<T, string, Task>)m)(scopedState, key);
        }
        if (!notifyDisabled)
        {
            await eventBus.PublishAsync(new StateChangeEvent<T>() { Key = key, Value = scopedState });
        }
    }

    public event Func<T, string?, Task> OnStateChanged;

    [RequiresUnreferencedCode("Tato metoda využívá reflexi k deserializaci JSON.")]
    [RequiresDynamicCode("Tato metoda může při běhu generovat kód na míru pomocí reflexe.")]
    public async Task AfterRenderAsync(bool firstRender, string? key = null)
    {
        // The earlier flag shows whether this is the call that first enables storage.
        var _storageEnabled = storageEnabled;
        storageEnabled = true;
        if (!StateLoaded)
            await GetStateAsync();
        // On that first call, state that was already loaded, from the cache or set before render,
        // is copied into session storage.
        if (!_storageEnabled && StateLoaded)
            await saveToStorage(key);
    }

    public virtual void Dispose()
    {
        blazorRenderDependService.Remove(this);
    }

    public async Task RunWithNotify(Func<Task> action, string? key = null)
    {
        try
        {
            // Notifications are held back while the action runs, and one notification is sent
            // afterwards even if the action throws.
            notifyDisabled = true;
            await action();
        }
        finally
        {
            notifyDisabled = false;
            await notifyChange(key);
        }
    }
}
