/*
 * Resolves which site and page each HTTP request belongs to, and caches the result as a
 * FrontRequestInfo in HttpContext.Items so later calls in the same request reuse it.
 * GetRequestInfo does the work. It first looks for FrontRequestMetadata on the routed endpoint,
 * then reads the siteName and pageName route values. If neither gives a site, it matches the host
 * against a static domain table that is filled lazily from the site store. initInfo then fills in
 * the URL, the merged route, query and form values, the referer and the user flags. The
 * convenience getters, SetSite and NotFound404 all go through this cached info.
 */
using Elvavex.Fronts;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Routing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Routing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using Microsoft.AspNetCore.Builder;

namespace Elvavex.Web.Services
{
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Ausstehend>")]
    public class HttpContextService
    {
        public HttpContextService(IHttpContextAccessor contextAccessor)
        {
            this.contextAccessor = contextAccessor;
        }

        /// <summary>
        /// Returned by getSiteFromDomain when no domain key matches the host; it is static, so
        /// every instance shares it.
        /// </summary>
        public static Site? DefaultSiteIfNotResolved { get; set; } = null;
        /// <summary>
        /// Key under which the resolved FrontRequestInfo is cached in HttpContext.Items;
        /// GetRequestInfo returns the cached object when this key is present.
        /// </summary>
        public const string Request_Info = "Request_Info";
        /// <summary>
        /// Static table from lower-cased domain, or domain plus "/" plus SitePath, to site.
        /// getSiteFromDomain fills it once under a lock when it is empty, and every instance and
        /// request shares it.
        /// </summary>
        public static Dictionary<string, Site> SitesByDomain = new Dictionary<string, Site>();

       
        private IHttpContextAccessor contextAccessor;

        /// <summary>
        /// Registers a site's domains, then recurses into its children, which are found by querying
        /// with a child Site named "*" of the parent; the whole tree below each root is walked
        /// depth first.
        /// </summary>
        private static void addSites(IPersistableService<Site> siteService, Site parent)
        {
            if(parent.Domains != null)
            {
                var domains = parent.Domains.Select(it => it.ToLower());
                foreach (var d in domains)
                {
                    var domainWithPath = string.IsNullOrEmpty(parent.SitePath) ? d : d + "/" + parent.SitePath;
                    // The first site to register a key keeps it; later sites with the same domain
                    // and path are skipped.
                    if (!SitesByDomain.ContainsKey(domainWithPath)) SitesByDomain.Add(domainWithPath, parent);
                }
            }
            
            var childs  = siteService.All(new Site(parent, "*"));
            foreach (var child in childs)
            {
                addSites(siteService, child);
            }
        }

        public HttpContext? GetContext()
        {
            return this.contextAccessor?.HttpContext;
        }


        public bool? ResponseStarted
        {
            get
            {
                return GetContext()?.Response?.HasStarted;
            }
        }
        //load site based on request url
        protected virtual Site getSiteFromDomain(HttpContext context)
        {
            var domain = context.Request.Host.Value.ToString();
            domain = domain.Trim('/');
            // The port is dropped, so a host of "d:8080" is looked up as "d".
            if (domain.Contains(":")) domain =domain.Split(':')[0];
            List<KeyValuePair<string, Site>> sites;
            lock (SitesByDomain)
            {
                // The table is filled only on first use; the lock keeps concurrent requests from
                // loading it twice.
                if (!SitesByDomain.Any())
                {
                    var siteService = Environment.GetService<IPersistableService<Site>>();
                    var rootSites = siteService.All(new Site("*"));
                    
                    foreach (var site in rootSites)
                    {
                        addSites(siteService, site);
                    }
                }
                // Matches both the bare domain key and every key that carries a path under that
                // domain.
                sites = SitesByDomain
                    .Where(it => it.Key == domain || it.Key.StartsWith(domain + "/"))
                    .ToList();
            
                // With several matches, the site whose path segment starts the request path wins.
                // For keys "d" and "d/shop" and path "/shop/cart", the key "d/shop" splits to
                // ["d","shop"], the segment "shop" matches, and that site is returned.
                if(sites.Count > 1)
                {
                    foreach(var s in sites.Where(it=>it.Key.Contains("/")))
                    {
                        if(context.Request.Path.StartsWithSegments(new PathString("/"+ s.Key.Split("/".ToCharArray(),StringSplitOptions.RemoveEmptyEntries)[1])))
                        {
                            return s.Value;
                        }
                    }
                }
            }
            
            // With a single match, or with no path match, the first match is used; with no match
            // at all, the default site is returned.
            return sites.FirstOrDefault().Value ?? DefaultSiteIfNotResolved;
        }


        /// <summary>
        /// Merges route values, query string and, for form posts, form fields into one dictionary,
        /// written with SetValue in that order; a null context gives an empty dictionary.
        /// </summary>
        protected virtual Dictionary<string, object> getAllRouteValues(HttpContext? context)
        {
            var result = new Dictionary<string, object>();
            if (context?.Request?.RouteValues is not null)
            {
                foreach (var key in context.Request.RouteValues)
                {
                    result.SetValue(key.Key, key.Value);
                }
            }
            if (context?.Request?.Query is not null)
            {
                foreach (var key in context.Request.Query)
                {
                    result.SetValue(key.Key, key.Value);
                }
            }
            // HasFormContentType is checked first, so Form is read only for form content.
            if (context?.Request?.HasFormContentType == true && context?.Request?.Form is not null)
            {
                foreach (var key in context.Request.Form)
                {
                    result.SetValue(key.Key, key.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the request-dependent fields of info and stores it in context.Items, which makes
        /// it the cached result for GetRequestInfo. Up to five attempts are made, 100 ms apart, and
        /// the exception from the fifth is logged and rethrown.
        /// </summary>
        protected internal virtual FrontRequestInfo initInfo(FrontRequestInfo info, HttpContext context)
        {
            int retryCount = 0;
            while (retryCount < 5)
            {
                try
                {
                    info.Url = context.Request.GetEncodedUrl();
                    info.RouteValues = getAllRouteValues(context);
                    info.Referer = context.Request.Headers["Referer"]
                        .ToString();
                    // User data comes from the accessor's current context, not from the context
                    // argument.
                    var user = GetUser();
                    if (user?.Identity is not null)
                    {
                        info.UserName = user.Identity.Name;
                        info.IsAuthenticated = user.Identity.IsAuthenticated;
                        info.IsAdmin = user.IsAdmin();
                        info.IsSysadmin = user.IsSysAdmin();
                    }
                    context.Items[Request_Info] = info;
                    return info;
                }
                catch (Exception ex)
                {
                    if (retryCount == 4)
                    {
                        ExceptionHelper.LogException<HttpContextService>(ex);
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(100);
                        retryCount++;
                    }
                }
            }
            throw new Exception("FrontRequestInfo init error.");
        }
        /// <summary>
        /// Returns the cached info for the request, or builds it once under a lock on the context
        /// so concurrent callers within one request share one object. Returns null when there is no
        /// context, or when neither endpoint metadata nor site resolution yields a site.
        /// </summary>
        public virtual FrontRequestInfo? GetRequestInfo(HttpContext? context = null)
        {
            FrontRequestInfo? info = null;
            if (context == null) context = this.contextAccessor?.HttpContext;
            if (context == null) return null;
            lock (context)
            {
                if (context.Items.ContainsKey(Request_Info))
                {
                    return (FrontRequestInfo)context.Items[Request_Info];
                }
                var siteName = context.Request.RouteValues.GetValue<string?>("siteName", null);
                var pageName = context.Request.RouteValues.GetValue<string?>("pageName", null);
                var endpoint = context.GetEndpoint();
                var metadataResult = endpoint?.Metadata.OfType<FrontRequestMetadata>().Distinct();
                if (metadataResult?.Any() == true)
                {
                    // Try get by url first - in case of Catalog, we have 2 meta with page content at start
                    var metadata = metadataResult.First();
                    // With several distinct metadata entries, the one whose route pattern matches
                    // the path is preferred, then the one whose site name equals the siteName
                    // route value. If neither matches, the case is logged and info stays null.
                    if (metadataResult.Count() > 1)
                    {
                        metadata = metadataResult.FirstOrDefault(it=>it.RoutePattern.Match(context.Request.Path, context.Request.RouteValues))
                            ?? metadataResult.FirstOrDefault(it=>it.Site.FullName == siteName);
                    }
                    if (metadata == null)
                    {
                        var s = metadataResult.Select(it => $"pattern: '{it.RoutePattern.RawText}', site: '{it.Site?.FullName}', page: '{it.Page?.FullName}'");
                        new NotImplementedException($"Multiple meta in endpoint for siteName '{siteName}' pageName '{pageName}' :\n {s.Join(System.Environment.NewLine)}")
                            .LogExceptionWithoutRequest<HttpContextService>(null);
                    }
                    else info = new FrontRequestInfo(metadata.Site, metadata.Page);
                }

                // An explicit siteName route value takes precedence over the host lookup.
                var routedSite = string.IsNullOrEmpty(siteName) ? getSiteFromDomain(context) : new Site(siteName).AsActual();
                if (routedSite != null)
                {
                    if (info == null)
                    {
                        var page = string.IsNullOrEmpty(pageName) ? null : new Page(routedSite, pageName).AsActual();
                        info = new FrontRequestInfo(routedSite, page);
                    }
                    else
                    {
                        // When metadata already produced an info, the routed site replaces its
                        // site, and a pageName route value replaces its page.
                        info.SiteName = routedSite.FullName;
                        info.PageName = string.IsNullOrEmpty(pageName) ? info.PageName : pageName;
                    }
                }
                // initInfo also writes the result into context.Items, which is what makes the next
                // call return early.
                if (info != null) return initInfo(info, context);
                return null;

            }
        }
        public string? GetCurrentPageUrl() => GetRequestInfo()?.Url;
        public ClaimsPrincipal? GetUser() => contextAccessor.HttpContext?.User;

        public Dictionary<string, object>? GetCurrentRouteAllValues() => GetRequestInfo()?.RouteValues;
        public Page? GetCurrentPage() => GetRequestInfo()?.GetPage();

        [Obsolete("Use GetContext().GetEndpoint()", true)]
        public Endpoint? GetEndpoint() => this.contextAccessor.HttpContext?.GetEndpoint();

        public virtual Page? GetCurrentPage(HttpContext? context) => GetRequestInfo(context)?.GetPage();

        public Dictionary<string, object> GetAllRouteValues(HttpContext? context) => GetRequestInfo()?.RouteValues ?? new Dictionary<string, object>();

        public Site? GetSite() => GetRequestInfo()?.GetSite();
        /// <summary>
        /// Changes the site for the rest of the request. It updates the cached info, or, when
        /// nothing has been resolved yet, creates and caches a new info that holds only the site.
        /// </summary>
        public void SetSite(Site? site)
        {
            var info = GetRequestInfo();
            if(info == null && contextAccessor?.HttpContext != null)
            {
                info = new FrontRequestInfo(site, null);
                initInfo(info, contextAccessor.HttpContext);
            }
            else if (info != null) info.SiteName = site?.FullName;
        }

        public virtual Site? GetSiteFromContext(HttpContext context) => GetRequestInfo(context)?.GetSite();

        /// <summary>
        /// Response 404 Not Found
        /// </summary>
        /// <param name="message"></param>
        public void NotFound404(string message)
        {
            // Runs only when a context exists and the response has not started; without a context
            // ResponseStarted is null, so that case throws too. It clears the response, sets 404,
            // leaves the message in Items["Error404"] and calls GetCurrentPage so the request info
            // is resolved and cached.
            if (ResponseStarted == false)
            {
                var context = contextAccessor.HttpContext;
                context.Response.Clear();
                context.Response.StatusCode = 404;
                context.Items["Error404"] = message;
                GetCurrentPage(context);
            }
            else
            {
                // Once the response has started its status can no longer change, so the 404 is
                // raised as an exception instead.
                throw new System.Exception("Page not found (404): " + message);
            }
        }

    }
}
