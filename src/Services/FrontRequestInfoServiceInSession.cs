/*
 * Keeps the current site, page, raw URL and route values in a session-storage-backed
 * FrontRequestInfo, filling them from the live HTTP context the first time state is read.
 * GetStateAsync runs InitFromContext while the base reports no state loaded; InitFromContext
 * writes plain names and values through SetValue inside one RunWithNotify call. GetSite and
 * GetPage rebuild Site and Page objects from those stored names and keep them in fields for the
 * life of the instance. GetRouteValue prefers the stored route values and falls back to the
 * request's own. The class is marked obsolete as an error, so any reference to it fails to
 * compile.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.EventBus;
using Elvavex.Web.Models;
using Elvavex.Web.Services.State;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    [Obsolete("Dont use", true)]
    public class FrontRequestInfoServiceInSession : SessionStorageStateManager<FrontRequestInfo>
    {
        /// <summary>
        /// Filled either by InitFromContext from the context or later by GetSite and GetPage from
        /// the stored names; nothing shown clears them once they are set.
        /// </summary>
        private Site? site;
        private Page? page;

        /// <summary>
        /// Keys into FrontRequestInfo.Values under which the site name, page name, raw URL and
        /// route value dictionary are stored.
        /// </summary>
        private static string SiteKey = "_Request_Site";
        private static string PageKey = "_Request_Page";
        private static string UrlKey = "_Request_Url";
        private static string RouteValuesKey = "_Request_RouteValues";

        private HttpContextService contextService;

        public FrontRequestInfoServiceInSession(
                HttpContextService contextService,
                ProtectedSessionStorage sessionStorage, 
                IMemoryCache cache, 
                IServiceProvider serviceProvider, 
                BlazorRenderDependService blazorRenderDependService,
                IScopedEventBus eventBus
            ) : base(sessionStorage, cache, serviceProvider, blazorRenderDependService, eventBus)
        {
            this.contextService = contextService;
        }

        public override async Task<FrontRequestInfo> GetStateAsync(string? key = null)
        {
            // Initialisation must run before the base loads state, so the first read already
            // contains the values taken from the request.
            if(!StateLoaded)
                await InitFromContext();

            return await base.GetStateAsync(key);
        }

        public async Task<T?> GetValue<T>(string key)
        {
            var info = await GetStateAsync();
            // A missing state or a null Values dictionary yields default(T) rather than throwing.
            return info?.Values == null ? default : info.Values.GetValue<T>(key);
        }

        public async Task SetValue<T>(string key, T value)
        {
            // Calls the base GetStateAsync directly so that writes made during InitFromContext do
            // not re-enter this class's override and start initialisation again.
            var info = await base.GetStateAsync();
            info.Values.SetValue(key, value);
            await this.SetStateAsync(info);
        }

        public async Task<Site?> GetSite()
        {
            // Reading state first ensures InitFromContext has had its chance to set the site field
            // before it is checked.
            var info = await this.GetStateAsync();

            if(site == null )
            {
                // Only a non-empty stored name produces a Site; otherwise the field stays null and
                // the next call tries again.
                var siteName = await this.GetValue<string>(SiteKey);
                if(!string.IsNullOrEmpty(siteName))
                {
                    if(site == null)
                        site = new Site(siteName).AsActual(false);
                }
            }

            return site;
        }

        public async Task<Page?> GetPage()
        {
            if (page == null)
            {
                // A page is resolved relative to its site, so the site field must be filled first;
                // with no site the result is null.
                await this.GetSite();
                if (site is not null)
                {
                    var pageName = await this.GetValue<string>(PageKey);
                    if (!string.IsNullOrEmpty(pageName))
                    {
                        if (page == null)
                            page = new Page(site, pageName).AsActual(false);
                    }
                }
            }

            return page;
        }

        public async Task<string?> GetRawUrl()
        {
            return await GetValue<string>(UrlKey); 
        }

        public async Task<T?> GetRouteValue<T>(string paramName, T? emptyValue = default)
        {
            var routeValues = await GetValue<Dictionary<string, object>>(RouteValuesKey);

            // When no route values were stored, for example because initialisation returned early,
            // the route values of the current HttpContext are read; no context gives emptyValue.
            if(routeValues == null)
            {
                var rv = contextService.GetContext()?.Request.RouteValues;
                if (rv == null)
                    return emptyValue;

                return rv.GetValue(paramName, emptyValue);
            }

            return routeValues == null ? emptyValue : routeValues.GetValue<T>(paramName, emptyValue);
        }

        internal async Task InitFromContext()
        {
            // A missing endpoint or one whose display name contains "_blazor", such as the Blazor
            // circuit connection, leaves state untouched, so values come only from ordinary page
            // requests.
            var ep = contextService.GetEndpoint();
            if(ep == null 
                || ep.DisplayName.Contains("_blazor"))
                return;

            if(site == null)
                site = contextService.GetSite();

            if(site != null)
            {
                await RunWithNotify(async () =>
                {
                    await this.SetValue(SiteKey, site.FullName);

                    if (page == null)
                        page = contextService.GetCurrentPage();

                    if (page != null)
                    {
                        // URL and route values are stored only when a page was resolved; with a
                        // site but no page, only the site name is saved.
                        await this.SetValue(PageKey, page.FullName);
                        await this.SetValue(UrlKey, contextService.GetCurrentPageUrl());
                        await this.SetValue(RouteValuesKey, contextService.GetCurrentRouteAllValues());
                    }
                });
            }
        }
    }
}
