/*
 * Gives components the current FrontRequestInfo. It loads it from HttpContextService while the
 * response has not started, or takes it from PersistentComponentState when an earlier render saved
 * it there. When component state is persisted, the loaded state is saved under InfoKey so a later
 * render can restore it. GetState is synchronous and throws if nothing can be loaded.
 * GetStateAsync keeps polling the persisted state until a timeout. The value, site, page, URL and
 * route accessors all go through GetState, and ForceState lets callers supply the state directly.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.JSInterop;
using Elvavex.Authentication;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection.Emit;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Elvavex.Web.Services;

public class FrontRequestInfoService : IDisposable, IAdminContext
{
	public const int DefaultLoadWaitTime = 10000;
	public bool StateLoaded { get; protected set; } = false;
	protected FrontRequestInfo State { get; set; } = new FrontRequestInfo();


	private readonly HttpContextService contextService;
	private readonly IJSRuntime jsRuntime;
	protected PersistentComponentState persistentComponentState;
	protected PersistingComponentStateSubscription persistingComponentStateSubscription;
	protected IElvavexAuthService authService;
	/// <summary>
	/// Lets only one persisting callback at a time check and write the InfoKey entry.
	/// </summary>
	private SemaphoreSlim persistStateSemaphore = new SemaphoreSlim(1);

	public FrontRequestInfoService(HttpContextService contextService, IJSRuntime js,
			PersistentComponentState persistentComponentState, IElvavexAuthService authService)
	{
		this.contextService = contextService;
		this.jsRuntime = js;
		this.authService = authService;
		this.persistentComponentState = persistentComponentState;
		// The callback runs when component state is persisted; Dispose removes the subscription.
		persistingComponentStateSubscription = persistentComponentState.RegisterOnPersisting(storeToComponentState);
	}

	protected virtual async Task storeToComponentState()
	{
		// This call sits outside the try block, so a load timeout throws out of the persisting
		// callback instead of being logged below.
		await GetStateAsync(DefaultLoadWaitTime, true);
		if (StateLoaded)
		{
			try
			{
				await persistStateSemaphore.WaitAsync();
				// The state is written only when no entry can be taken under InfoKey.
				if (!persistentComponentState.TryTakeFromJson<FrontRequestInfo>(FrontRequestInfo.InfoKey, out var info))
					persistentComponentState.PersistAsJson(FrontRequestInfo.InfoKey, this.State);
			}
			catch (Exception ex)
			{
				ex.LogException<FrontRequestInfoService>("Error store persisted state: " + ex.Message);
			}
			finally
			{
				persistStateSemaphore.Release();
			}
		}
	}

	private void getState()
	{

		// HttpContext data is read only before the response starts; afterwards the state must come
		// from ForceState or the persisted state.
		if (!StateLoaded)
			if (contextService.ResponseStarted == false)
			{
				this.State = contextService.GetRequestInfo();

				// A null result from GetRequestInfo replaces the default instance with null and
				// leaves StateLoaded false.
				StateLoaded = this.State != null;
			}
	}

	/// <summary>
	/// Load state synchronously
	/// </summary>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public FrontRequestInfo GetState()
	{
		if (!StateLoaded)
		{
			getState();
			if (!StateLoaded)
				throw new Exception("Response already Started. FrontRequestInfo must be set explicitly (eg. by parameter)");
		}
		return State;
	}

	/// <summary>
	/// Load state asynchronously
	/// </summary>
	/// <param name="timeoutInMs"></param>
	/// <param name="throwTimeoutException"></param>
	/// <returns></returns>
	/// <exception cref="Exception"></exception>
	public async Task<FrontRequestInfo> GetStateAsync(int timeoutInMs = DefaultLoadWaitTime, bool throwTimeoutException = true)
	{

		getState();
		if (StateLoaded)
			return State;

		var waitMs = 10;

		// The loop header adds 1 and the body adds waitMs, so loadTime grows by 11 per pass. With
		// the default 10000 this gives 910 passes, each with a 10 ms delay.
		for (int loadTime = 0; loadTime < timeoutInMs; loadTime++)
		{
			// Sync Host/Webassembly state
			if (persistentComponentState.TryTakeFromJson<FrontRequestInfo>(FrontRequestInfo.InfoKey, out var restored) && restored != null)
				ForceState(restored);

			if (StateLoaded)
				return this.State;
			await Task.Delay(waitMs);
			loadTime += waitMs;
		}
		// With throwTimeoutException false, a timeout gives null instead of a logged exception.
		if (!throwTimeoutException)
			return null;

		Exception ex = new Exception($"FrontRequestInfo not set  explicitly (eg. by parameter) in timeout {timeoutInMs}ms");
		ex.LogException<FrontRequestInfoService>(null);
		throw ex;
	}

	public T GetValue<T>(string key, T emptyValue = default)
	{
		// GetState throws when nothing can be loaded, so reaching the return means the state
		// exists; emptyValue is returned only when its Values is null.
		if (GetState() == null || State.Values == null)
			return emptyValue;
		return State.Values.GetValue(key, emptyValue);
	}

	public void SetValue<T>(string key, T value)
	{
		var state = GetState();
		if (state != null)
		{
			// Values is created lazily so that a deserialized state without a value bag can still
			// take values.
			if (state.Values == null)
				state.Values = new Dictionary<string, object>();
			state.Values.SetValue(key, value);
		}
	}

	public Site GetSite(FrontRequestInfo info = null)
	{
		if (info == null)
			info = GetState();
		if (info == null)
			return null;
		// The site is rebuilt from its name only and resolved through PersistableHelper.AsActual.
		return PersistableHelper.AsActual(new Site(info.SiteName));
	}

	public Page GetPage(FrontRequestInfo info = null)
	{
		if (info == null)
			info = GetState();
		var site = GetSite(info);
		// A missing site or an empty PageName gives null.
		if (site == null || string.IsNullOrEmpty(info?.PageName))
			return null;
		var page = PersistableHelper.AsActual(new Page(site, info.PageName));
		return page;
	}

	public string GetRawUrl(FrontRequestInfo info = null)
	{
		return (info ?? GetState())?.Url;
	}

	public T GetRouteValue<T>(string paramName, T emptyValue = default)
	{
		// Route values kept in the state take priority. The live HttpContext is consulted only
		// when the state has none.
		var routeValues = GetState()?.RouteValues;
		if (routeValues == null)
		{
			// It is permitted access HttpContext routeValues only for SSR.
			// It generates errors hydration mismatch on client.
			var httpRouteValues = contextService.GetContext()?.Request.RouteValues;
			if (httpRouteValues == null)
				return emptyValue;

			return httpRouteValues.GetValue(paramName, emptyValue);
		}
		return routeValues == null ? emptyValue : routeValues.GetValue(paramName, emptyValue);
	}

	public Dictionary<string, object> GetRouteValues()
	{
		return GetState()?.RouteValues;
	}


	/// <summary>
	/// With the error flag set, any call to this overload fails to compile.
	/// </summary>
	[Obsolete("Dont use", true)]
	public void ForceState(Site site, Page page = null, string url = null, Dictionary<string, object> routeValues = null)
	{
	}

	public void ForceState(FrontRequestInfo info)
	{
		// A null argument is ignored and the current state stays as it is.
		if (info != null)
		{
			State = info;
			StateLoaded = info != null;
		}
	}

	public void Dispose()
	{
		persistingComponentStateSubscription.Dispose();
	}

	/// <summary>
	/// Gives IAdminContext callers a factory that returns the injected auth service.
	/// </summary>
	public Func<IElvavexAuthService> AuthService => () => authService;
}
