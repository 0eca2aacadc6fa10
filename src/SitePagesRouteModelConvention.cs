/*
 * Rewrites Razor page routes so that pages stored by the CMS answer on their own route patterns.
 * The DevFront dynamic page is pinned to a fixed placeholder template. For every other page route,
 * each selector whose template PageService resolves to a stored, published page gets that page's
 * route pattern and endpoint metadata naming the page and site. It also gets a host restriction
 * when the site has domains.
 */
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Routing;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using System;
using System.Linq;

namespace Elvavex.Web
{
    public class SitePagesRouteModelConvention : IPageRouteModelConvention
    {
        public void Apply(PageRouteModel model)
        {
            model.ToString();
            var pageService = Environment.GetService<PageService>();

            if (model.RelativePath == "/Areas/DevFront/Pages/DynamicPage.cshtml")
            {
                // Only the first selector is kept, with its template replaced.
                var selector = model.Selectors.FirstOrDefault();
                model.Selectors.Clear();
                selector.AttributeRouteModel.Template = "DevFront/DynamicPage/Fake";
                model.Selectors.Add(selector);
            }
            else
            {
                foreach (var selector in model.Selectors)
                {
                    var page = pageService.ParseFromPath(selector.AttributeRouteModel.Template);
                    if (page != null)
                    {
                        page = page.AsActual();
                        if (page != null)
                        {
                            var site = new Site(page.SiteName).AsActual();
                            // Unknown, missing and unpublished pages keep their original template.
                            if (page.IsPublished)
                            {
                                var routePattern = pageService.GetRoutePattern(page, site);
                                var conventions = selector.EndpointMetadata.Where(it => it is FrontRequestMetadata).Cast<FrontRequestMetadata>();

                                // If a selector already carries FrontRequestMetadata matching this
                                // page and site, Apply throws instead of registering the route
                                // twice.
                                if (conventions.Any(it => pageService.ComparePattern(it.RoutePattern, page, site, null)))
                                    throw new Exception("Route conventions alredy contains " + routePattern.RawText);

                                selector.AttributeRouteModel.Template = routePattern.RawText;
                                selector.EndpointMetadata.Add(new FrontRequestMetadata(routePattern, site, page));
                                // HostAttribute limits the endpoint to requests whose host is one
                                // of the site's domains.
                                if (site.Domains != null)
                                    selector.EndpointMetadata.Add(new Microsoft.AspNetCore.Routing.HostAttribute(site.Domains));
                            }
                        }
                    }
                }
            }
        }
    }
}
