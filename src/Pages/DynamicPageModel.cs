/*
 * Page model for a dynamic page. OnGetAsync resolves the request's site and current page, throwing
 * when either is missing, and registers the page by its full name. The view then calls
 * CreateHeadService and CreateService for page item services and GetLayout for the layout path.
 * All three rely on OnGetAsync having set DynamicPage and Site first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Elvavex.Web.Pages {
    public class DynamicPageModel : PageModel {
        public DynamicPageModel(IPageItemFactory pageItemFactory, HttpContextService httpContextService, FrontHtmlService frontHtmlService) {
            this.pageItemFactory = pageItemFactory;
            this.httpContextService = httpContextService;
            this.frontHtmlService = frontHtmlService;
        }

        private IPageItemFactory pageItemFactory;
        private HttpContextService httpContextService;
        private FrontHtmlService frontHtmlService;

        /// <summary>
        /// Starts as null despite the null! marker and stays so until OnGetAsync sets it.
        /// </summary>
        public Models.Page DynamicPage { get; private set; } = null!;

        public Site Site { get; private set; } = null!;

        public bool RenderPageHead => DynamicPage != null && DynamicPage.PageType == PageType.Dynamic;

        public bool IsAdmin => HttpContext.User.IsAdmin(true);

        public Task OnGetAsync() {
            Site = httpContextService.GetSiteFromContext(HttpContext);
            if (Site == null) {
                throw new Exception("Cannot resolve site for dynamicpage");
            }

            DynamicPage = httpContextService.GetCurrentPage(HttpContext);
            if (DynamicPage == null) {
                throw new Exception("Cannot resolve current page for dynamicpage");
            }

            return PageHelper.SetPageAsync(HttpContext, DynamicPage.FullName);
        }

        /// <summary>
        /// The head is built as a synthetic item of type "PageHead" and goes through the same
        /// factory as real items.
        /// </summary>
        public IPageItemService CreateHeadService() {
            var item = new DynamicPageItem {
                TypeName = "PageHead"
            };
            return pageItemFactory.CreateService(DynamicPage, item);
        }

        public IPageItemService CreateService(DynamicPageItem item) {
            return pageItemFactory.CreateService(DynamicPage, item);
        }

        public string GetLayout() {
            Models.Layout layout = null;
            // A layout named on the page is looked up as the actual one; if none is found, the
            // name itself is returned instead of a path.
            if (!string.IsNullOrEmpty(DynamicPage.Layout)) {
                layout = new Models.Layout(Site, DynamicPage.Layout).AsActual();
                if (layout == null) return DynamicPage.Layout;
            }

            if(layout == null) {
                var layoutService = Environment.GetService<IPersistableService<Models.Layout>>(null, false);
                var items = layoutService.All(new Models.Layout(Site, "*"));
                // With no layout named, takes the first site layout whose name contains "base" in
                // any letter case, else the first layout; First throws when the site has no
                // layouts.
                layout = items.FirstOrDefault(it => it.Name.Contains("base", StringComparison.OrdinalIgnoreCase)) ?? items.First();
            }

            var layoutPath = layout.GetRelativeDataPath();
            return layoutPath;
        }
    }
}
