/*
 * Builds site-aware page URLs and route patterns, and parses page locations from storage paths.
 * GetPageUrl climbs the page tree recursively, joining each parent's URL with the page name or
 * route template. SitePrefix adds the site path, and FormatUrlWithParameters fills placeholders.
 * SetPage binds a request to a page and can add a navigation entry and a canonical link through
 * other request services.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Elvavex.Helpers;
using Elvavex.IO;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using System.Text.RegularExpressions;

namespace Elvavex.Web.Services;

public class UrlParameter
{
    public string Name { get; internal set; }
    public bool Required { get; internal set; }
    public string DefaultValue { get; internal set; }
}

public class PageService
{
    /// <summary>
    /// Captures the inner text of each {…} placeholder as group exp, e.g. "tab=info".
    /// </summary>
    protected static Regex urlParamRegex = new Regex(@"{(?<exp>[^}]+)}", RegexOptions.Compiled);


    protected ISiteManager siteManager;

    public PageService(ISiteManager siteManager)
    {
        this.siteManager = siteManager;
    }

    /// <summary>
    /// Throws when the page does not exist in the site, while the Page overload returns "" for
    /// null.
    /// </summary>
    public virtual string GetPageUrl(string pageFullName, Site site, object parameters = null)
    {
        var page = new Models.Page(site, pageFullName).AsActual();
        if (page == null) throw new Exception($"Page {pageFullName} not found in site: {site?.FullName}");

        return GetPageUrl(page, site, parameters);
    }

    /// <summary>
    /// Get page url in site context
    /// </summary>
    /// <param name="page"></param>
    /// <param name="site"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public virtual string GetPageUrl(Page page, Site site, object parameters = null)
    {
        if (page == null) return "";
        if (site == null) site = new Site(page.SiteName).AsActual();

        // Root pages map to the site root: "/shop/" with SitePath "shop", otherwise "/".
        if (page.IsRootPage) return SitePrefix("/", site);

        // A RouteUrl starting with "/" is absolute; one starting with "#" follows the parent URL
        // without the page name; any other follows the page name. With parent "/shop/products",
        // name "item" and "detail/{id}", no parameters give "/shop/products/item/detail/{id}".
        // Parents are always built without parameters.
        if (!string.IsNullOrEmpty(page.RouteUrl))
        {
            if (page.RouteUrl.StartsWith("/")) return SitePrefix(FormatUrlWithParameters(page.RouteUrl, parameters), site);
            if (page.RouteUrl.StartsWith("#")) return SitePrefix(GetPageUrl(page.Parent, site).TrimEnd('/') + "/" + FormatUrlWithParameters(page.RouteUrl, parameters), site);
            return SitePrefix(GetPageUrl(page.Parent, site).TrimEnd('/') + "/" + page.Name + "/" + FormatUrlWithParameters(page.RouteUrl, parameters), site);
        }
        // The parent URL already carries the site prefix, so SitePrefix leaves it alone: root
        // "/shop/" plus "about" gives "/shop/about".
        return SitePrefix(GetPageUrl(page.Parent, site).TrimEnd('/') + "/" + page.Name, site);
    }

    public virtual async Task SetPage(HttpContext context, string fullName, bool addNavigation, bool setCanonical)
    {
        var cs = context.RequestServices.GetService<HttpContextService>();
        var info = cs.GetRequestInfo(context) ?? throw new Exception("Cannot get request info from context.");
        var site = info.GetSite();
        var page = new Models.Page(site, fullName).AsActual();

        if (page == null) throw new Exception("Page " + fullName + " not found in site " + site.FullName);
        // Set before the optional steps, so it stays set even if they fail.
        info.PageName = fullName;
        if (addNavigation)
        {
            var nav = context.RequestServices.GetService<NavigationService>();
            await nav.AddNavigation(page.FullName, page.PageTitle, PageHelper.GetPageUrl(page, site), 0, "page");
        }

        if (setCanonical)
        {
            var hs = context.RequestServices.GetService<FrontHtmlService>();
            await hs.SetCanonical(page, site, context.GetRouteData());
        }
    }

    /// <summary>
    /// Add site path prefix to URL if it is not already present
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public virtual string SitePrefix(string url, Site site)
    {
        // The prefix match ignores case: SitePath "/Shop/" gives prefix "/shop/", so "/SHOP/x"
        // stays as it is and "about" becomes "/shop/about".
        if (!string.IsNullOrEmpty(site.SitePath))
        {
            var prefix = ("/" + site.SitePath.Trim('/') + "/").ToLower();
            if (!url.ToLower().StartsWith(prefix)) url = prefix + url.Trim('/'); // do not add prefix if url is already prefixed
        }
        return url.Trim();
    }

    public virtual string FormatUrlWithParameters(string routeUrl, object parameters)
    {
        // Leading '#' and '/' are removed because callers add the separator themselves.
        routeUrl = routeUrl.TrimStart('#', '/');

        if (parameters == null)
            return routeUrl;
        else if (parameters is IDictionary<string, object> dic)
            return CollectionHelpers.Format(dic, routeUrl);
        else if (parameters is Microsoft.AspNetCore.Routing.RouteData rd)
            return CollectionHelpers.Format(rd.Values, routeUrl);

        return routeUrl.FormatWith(parameters);
    }

    public virtual Models.Page ParseFromPath(string parsePath, bool throwOnError = true)
    {
        // After the CoreHelper.TrimPathStart match is removed and backslashes become slashes,
        // "sites/main/sites/shop/pages/about/team/x" yields page "about/team" in site "shop"
        // nested under "main".
        var path = CoreHelper.TrimPathStart.Replace(parsePath, "").Replace('\\', '/');
        if (!path.StartsWith("sites/", StringComparison.OrdinalIgnoreCase))
        {
            if (!throwOnError) return null;
            throw new Exception("Invalid path $" + parsePath + " for page parsing.");
        }
        // 'sites/'
        path = path.Substring(6);

        var i = path.IndexOf("/");
        // get site
        var site = new Site(path.Substring(0, i));
        path = path.Substring(i + 1);
        // Each further "sites/<name>/" pair nests the site one level deeper under the previous
        // one.
        while (path.StartsWith("sites/", StringComparison.OrdinalIgnoreCase))
        {
            path = path.Substring(6);
            i = path.IndexOf("/");
            site = new Site(site, path.Substring(0, i));
            path = path.Substring(i + 1);
        }

        if (!path.StartsWith("pages/", StringComparison.OrdinalIgnoreCase))
        {
            if (!throwOnError) return null; throw new Exception("Invalid path $" + parsePath + " for page parsing.");
        }
        // 'pages/'
        path = path.Substring(6);

        // The last segment is dropped; a path without a slash after "pages/" is rejected.
        i = path.LastIndexOf("/");
        if (i < 0)
        {
            if (!throwOnError) return null; throw new Exception("Invalid path $" + parsePath + " for page parsing.");
        }

        return new Models.Page(site, path.Substring(0, i));
    }

    /// <summary>
    /// "{id}/{tab=info}" becomes "{id}/{tab?}", with id required and tab optional with default
    /// "info"; text after a second '=' is dropped.
    /// </summary>
    public virtual string ParseUrlParameters(string url, out List<UrlParameter> pars)
    {
        var parList = new List<UrlParameter>();

        url = urlParamRegex.Replace(url, (match) =>
        {
            var exp = match.Groups["exp"].Value;

            var par = new UrlParameter()
            {
                Name = exp.Contains('=') ? exp.Split('=')[0] : exp,
                Required = !exp.Contains('='),
                DefaultValue = exp.Contains('=') ? exp.Split('=')[1] : null
            };
            parList.Add(par);

            return "{" + par.Name + (par.Required ? "" : "?") + "}";
        });

        pars = parList;

        return url;
    }

    public Microsoft.AspNetCore.Routing.Patterns.RoutePattern GetRoutePattern(Page page, Site site)
    {

        var url = GetPageUrl(page, site);

        var pattern = Microsoft.AspNetCore.Routing.Patterns.RoutePatternFactory.Parse(url);
        // Throws when the parsed pattern's raw text differs from the built URL.
        if (pattern.RawText != url) throw new Exception("Error in page url pattern " + url);

        return pattern;
    }

    /// <summary>
    /// Compare data pattern with page pattern in site context
    /// </summary>
    /// <param name="routePattern"></param>
    /// <param name="page"></param>
    /// <param name="site"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool ComparePattern(Microsoft.AspNetCore.Routing.Patterns.RoutePattern routePattern, Page page, Site site, object value)
    {
        var testPatter = GetRoutePattern(page, site);
        // Compares raw texts only, with null counting as empty.
        return (routePattern.RawText ?? "") == (testPatter.RawText ?? "");
    }

    public virtual Dictionary<Site, string> GetPageSitesUrls(Page page, Dictionary<string, object> routeValues, string RootSite = null, bool notNullOnly = true)
    {
        var root = String.IsNullOrEmpty(RootSite) ? null : new Site(RootSite).AsActual();
        // With a root, only that site and its child sites are searched; otherwise all sites are
        // searched.
        var sites = root == null ? siteManager.AllSites() : new Site[] { root }.Union(siteManager.ChildSites(root));
        // Top-level sites come first, then the rest by title; each site maps to this page's
        // counterpart there, or null.
        Dictionary<Site, Page> pages = sites.Where(it => it != null).OrderBy(it => it.Parent == null ? 0 : 1).ThenBy(it => it.GetTitle()).Select(it => new { s = it, p = new Models.Page(it, page.FullName).AsActual() }).ToDictionary(it => it.s, it => it.p);
        // With notNullOnly false, sites lacking the page keep an empty URL, as GetPageUrl returns
        // "" for null.
        return pages.Where(it => !notNullOnly || it.Value != null).ToDictionary(it => it.Key, it => GetPageUrl(it.Value, it.Key, routeValues));
    }

}
