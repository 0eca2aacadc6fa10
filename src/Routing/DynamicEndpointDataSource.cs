/*
 * Builds and publishes the route endpoints for each published page of each site. Each endpoint is
 * copied from a template endpoint: the DynamicPage Razor page, an endpoint already tagged for the
 * page, or the Razor page found at the page's view path. The full build runs once, on the first
 * read of Endpoints or the first UpdateEndpoints call. Later changes go through UpdateEndpoints,
 * which edits a copy under Lock, swaps it in and cancels the previous change token so routing
 * reads the list again. Generated endpoints carry a FrontRequestMetadata naming their site and
 * page, which later lookups match on.
 */
using Elvavex.Sites;
using Elvavex.Persistency;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Patterns;
using Microsoft.Extensions.Primitives;
using Serilog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using Page = Elvavex.Web.Models.Page;

namespace Elvavex.Web.Routing;

public class DynamicEndpointDataSource : EndpointDataSource {
  IEndpointRouteBuilder routeBuilder;
  /// <summary>
  /// Set by createEndpoints to the DynamicPage template; addEndpoint falls back to it when no
  /// template is passed, so a full build must run before UpdatePageEndpoint adds an endpoint.
  /// </summary>
  RouteEndpoint dynamicPageEndpoint;
  PageService pageService;

  /// <summary>
  /// The source behind _changeToken; cancelling it is what tells holders of GetChangeToken that
  /// Endpoints has changed.
  /// </summary>
  CancellationTokenSource? _cancellationTokenSource;
  IChangeToken? _changeToken = null;
  protected readonly object Lock = new object();
  List<Endpoint> _endpoints = null;
  #region Constructors
  public DynamicEndpointDataSource() {

  }
  public DynamicEndpointDataSource(IEndpointRouteBuilder builder, PageService pageService) {
    routeBuilder = builder;
    this.pageService = pageService;
  }
  /// <summary>
  /// Lets an instance made with the parameterless constructor get its builder and page service
  /// later; both must be set before Endpoints is read.
  /// </summary>
  public void SetRouteBuilder(IEndpointRouteBuilder builder, PageService pageService) {
    routeBuilder = builder;
    this.pageService = pageService;
  }

  #endregion

  public override IReadOnlyList<Endpoint> Endpoints {
    get {
      // If the build throws, the exception reaches the caller and the next read tries again.
      if (_endpoints == null) { UpdateEndpoints(null); }
      return _endpoints;
    }
  }


  /// <summary>
  /// The token is made on the first call when no UpdateEndpoints call has made one yet.
  /// </summary>
  public override IChangeToken GetChangeToken() {
    lock (Lock) { return this._changeToken ??= new CancellationChangeToken((_cancellationTokenSource = new CancellationTokenSource()).Token); }
  }
  /// <summary>
  /// Builds one endpoint for the page from template rp, or from dynamicPageEndpoint when rp is
  /// null, appends it to endpoints and returns it.
  /// </summary>
  private RouteEndpoint addEndpoint(List<Endpoint> endpoints, Site site, Page page, RouteEndpoint rp = null) {
    var rpReq = rp;
    rp ??= dynamicPageEndpoint;

    var url = pageService.GetPageUrl(page, site);

    List<UrlParameter>? url_pars = null;
    RoutePattern routePattern;
    RouteEndpointBuilder builder;
    try {
      routePattern = getRoutePattern(site, page, ref url, out url_pars);
      // Lower Order wins in routing, so the copy beats an explicitly passed template: a template
      // with Order 0 gives -1, and with no template the order is 1 - 1 = 0.
      builder = new RouteEndpointBuilder(rp.RequestDelegate, routePattern, (rpReq?.Order ?? 1) - 1);
      builder.DisplayName = $"Page: /{url.TrimStart('/')}";
      foreach (var m in rp.Metadata) {
        // The template's own site, page, route name and front-request metadata are dropped so the
        // copy carries only this page's.
        if (m is Site || m is Page || m is RouteNameMetadata || m is FrontRequestMetadata) { continue; }
        builder.Metadata.Add(m);
      }

      // The name holds both full names, so the same page served by two sites gets two different
      // route names.
      builder.Metadata.Add(new RouteNameMetadata("site_" + site.FullName + "_page_" + page.FullName));
      builder.Metadata.Add(new FrontRequestMetadata(routePattern, site, page));
      // Restricts matching to the site's domains, which keeps the same URL on different sites
      // apart. A site without domains answers on any host.
      if (site.Domains?.Length > 0)
        builder.Metadata.Add(new HostAttribute(site.Domains));
      var subEp = new RouteEndpoint(builder.RequestDelegate, builder.RoutePattern, builder.Order,
                                  new EndpointMetadataCollection(builder.Metadata), builder.DisplayName);
      endpoints.Add(subEp);

      return subEp;
    }
    catch (Exception ex) {
      // Lists each parsed parameter with its default, such as id='5', so the logged and rethrown
      // error shows what the pattern was built from.
      var pars = url_pars == null ? "" : string.Join(", ", url_pars.Select(it => $"{it.Name}='{it.DefaultValue}'"));
      ex = new Exception($"Error add endpoint url '{url}' parameters: {{ {pars} }} error: {ex.Message} ", ex);
      ExceptionHelper.LogException<DynamicEndpointDataSource>(ex);
      throw ex;
    }
  }

  /// <summary>
  /// ParseUrlParameters rewrites url and reports its parameters; url is passed by ref so the
  /// caller's error message shows the rewritten form. The defaults always hold pageName and
  /// siteName, plus each parameter whose default is not null.
  /// </summary>
  RoutePattern getRoutePattern(Site site, Page page, ref string url, out List<UrlParameter> pars) {
    url = pageService.ParseUrlParameters(url, out pars);

    dynamic rd = new ExpandoObject();
    var rdd = (IDictionary<string, object>)rd;
    rdd["pageName"] = page.FullName;
    rdd["siteName"] = site.FullName;
    foreach(var par in pars) {
      if (par.DefaultValue != null) { rdd[par.Name] = par.DefaultValue; }
    }

    return RoutePatternFactory.Parse(url, rd, null);
  }

  List<Endpoint> createEndpoints() {
    var endpoints = new List<Endpoint>();

    var routeEndpoints = routeBuilder.DataSources
              .SelectMany(it => it.Endpoints)
              .Where(it => it is RouteEndpoint)
              .Cast<RouteEndpoint>()
              .ToList();

    // The DynamicPage template may carry either display name, so both are accepted.
    var dynamicPageEndpoints = routeEndpoints
        .Where(it => it.DisplayName == "Page: /DynamicPage" || it.DisplayName == "/DynamicPage"); ;

    var dynamic_ep = dynamicPageEndpoint = dynamicPageEndpoints.FirstOrDefault();
    if (dynamicPageEndpoint == null) { throw new Exception($"Cannot find default endpoint for DynamicPage. Chcheck if RazorPages are registered."); }

    ISiteManager siteManager = Environment.GetService<ISiteManager>()!;
    var pageManager = Environment.GetService<IPageManager>()!;
    var allsites = siteManager.AllSites();
    foreach (var site in allsites) {
      // Only published pages with a type other than None get endpoints.
      var pages = pageManager.AllPages(site)
        .Where(it => it.IsPublished && it.PageType != PageType.None);

      foreach (var page in pages) {

        var pageEps = routeEndpoints.Where(it => it.Metadata.GetMetadata<FrontRequestMetadata>()?.Page?.FullName == page.FullName);
        // A page taken from another site reuses the endpoint that site has for it, when one
        // exists, and nothing more is added for it.
        if (!string.IsNullOrEmpty(page.OriginalSite)) {
          dynamic_ep = pageEps.FirstOrDefault(it => it.Metadata.GetMetadata<FrontRequestMetadata>()?.Site?.FullName == page.OriginalSite);
          if (dynamic_ep != null) {
            addEndpoint(endpoints, site, page, dynamic_ep);
            continue;
          }
        }
        // Dynamic and Internal pages are always served through the DynamicPage template.
        if (page.PageType == PageType.Dynamic || page.PageType == PageType.Internal) {
          // dynamicPageEndpoint
          addEndpoint(endpoints, site, page, null);
        }
        else {
          // Other types first look for an endpoint already tagged for this site and page, then for
          // a Razor page whose relative path equals the page's view path, compared in lower case.
          dynamic_ep = pageEps.FirstOrDefault(it => it.Metadata.GetMetadata<FrontRequestMetadata>()?.Site?.FullName == site.FullName);

          if (dynamic_ep == null) {
            var razorPageEndpoints = routeEndpoints.Where(it => it.Metadata.Any(md => md is PageActionDescriptor));
            dynamic_ep = razorPageEndpoints.FirstOrDefault(it => it.Metadata.GetMetadata<PageActionDescriptor>().RelativePath.ToLower() == pageManager.GetViewPath(page).ToLower());
            if (dynamic_ep != null)
              dynamic_ep = addEndpoint(endpoints, site, page, dynamic_ep);
          }
          if (!string.IsNullOrEmpty(page.OriginalSite) && dynamic_ep != null) {
            addEndpoint(endpoints, site, page, dynamic_ep);
          }
        }

      }

    }

    return endpoints;
  }

  public void UpdateEndpoints(Action<List<Endpoint>>? action) {
    lock (Lock) {
      // The action changes a copy, so readers of the published list never see it change.
      var updatedEndpoints = _endpoints?.ToList();
      // The empty list is set before building, so a read of Endpoints during the build does not
      // start a second build. A failed build sets it back, so the next read builds again.
      if (_endpoints == null) {
        _endpoints = new List<Endpoint>();
        try { updatedEndpoints = createEndpoints(); }
        catch { _endpoints = null; throw; }
      }

      action?.Invoke(updatedEndpoints);
      // The list and token are swapped before the old source is cancelled, so code reacting to the
      // cancellation already sees the new list and a fresh token.
      var oldCancellationTokenSource = _cancellationTokenSource;
      _endpoints = updatedEndpoints;
      _cancellationTokenSource = new CancellationTokenSource();
      _changeToken = new CancellationChangeToken(_cancellationTokenSource.Token);
      oldCancellationTokenSource?.Cancel();
    }
  }

  public void UpdatePageEndpoint(Site site, Page page) {
    // Without a route builder the call does nothing.
    if(routeBuilder == null) { return; }

    UpdateEndpoints(eps => {
      var withFRMeta = eps.Select(it => new { ep = it, meta = it.Metadata.GetMetadata<FrontRequestMetadata>() });

      var changedEps = withFRMeta.Where(it => it.meta != null && it.meta.Site?.FullName == site.FullName && it.meta.Page?.FullName == page.FullName);
      foreach(var cheps in changedEps.ToList()) {
        // Every endpoint for this site and page is removed before one fresh endpoint, built from
        // DynamicPage, is added for a published page.
        eps.Remove(cheps.ep);
      }
      // An unpublished page is only removed.
      if (page.IsPublished)
        addEndpoint(eps, site, page);
    });

  }

  }
