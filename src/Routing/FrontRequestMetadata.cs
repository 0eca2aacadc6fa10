/*
 * Route endpoint metadata tying a generated endpoint to its pattern, site and page; the endpoint
 * builder matches site and page full names to find, reuse and replace endpoints.
 */
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Routing.Patterns;

namespace Elvavex.Web.Routing;
public class FrontRequestMetadata {
  public RoutePattern RoutePattern { get; set; }
  public Site? Site { get; set; }
  public Page? Page { get; set; }

  public FrontRequestMetadata() {
  }
  public FrontRequestMetadata(RoutePattern routePattern, Site? site, Page? page) {
    RoutePattern = routePattern;
    Site = site;
    Page = page;
  }
  public override string ToString() {
    return $"Site: {Site?.FullName} page: {Page?.FullName} route: {RoutePattern?.RawText}";
  }
}
