/*
 * Stores CMS pages through the file-backed persistable base service and adds page tree operations:
 * listing subpages and descendants, publishing, and unpublishing that cascades down the tree. A
 * site's pages are merged with pages inherited from its ancestor sites, which are cloned and
 * relabelled as the child site's. Saving refreshes the dynamic endpoint of Dynamic and Internal
 * pages. Creating subpages writes a dedicated Razor layout before the page itself is created.
 */
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elvavex.Web
{
    public class PageManager : FilePersistableServiceBase<Page>, IPageManager
    {
        private IPersistableService<Layout> layoutService;

        public PageManager(ConfigSerializer serializer, ConfigPaths cfgPath, IMemoryCache cache, IPersistableService<Layout> layoutService) : base(serializer, cfgPath, cache)
        {
            this.layoutService = layoutService;
            useFullCache = true;
        }

        public static string SubPageLayoutPrefix = "SubPages_";

        /// <summary>
        /// Subpages are the pages All returns for a dummy Page named "*" built under item.
        /// </summary>
        public virtual IEnumerable<Page> SubPages(Site site, Page item)
        {
            return this.All(new Page(site, "*", item));
        }

        public void Publish(Page item)
        {
            item.IsPublished = true;
            Save(item);
        }

        /// <summary>
        /// Unlike Publish, this cascades: every subpage is unpublished recursively, and each one is
        /// saved on its own.
        /// </summary>
        public void Unpublish(Page item)
        {
            item.IsPublished = false;
            Save(item);

            var site = new Site(item.SiteName);
            var subpages = SubPages(site, item);

            foreach (var subPage in subpages)            
                Unpublish(subPage);            
        }

        /// <summary>
        /// Lazy depth-first walk in pre-order: each page is yielded before its descendants, and
        /// each level queries its subpages again. A null dummy starts from the site's top-level
        /// pages.
        /// </summary>
        IEnumerable<Page> allDescendants(Site site, Page dummy)
        {
            var pages = dummy == null ? All(new Page(site, "*")) : SubPages(site, dummy);

            foreach (var page in pages)
            {
                yield return page;

                foreach (var rs in allDescendants(site, page))
                    yield return rs;
            }
        }

        public override Page Get(Page dummy, bool throwIfNotExist = false)
        {            
            return base.Get(dummy, throwIfNotExist);
        }

        protected override string getCacheKey(Page item)
        {
            // For example, site "a" and full name "b" give the key "a_Page_b".
            var cacheKey = item.SiteName + "_Page_" + item.FullName;

            return cacheKey;
        }

        public IEnumerable<Page> AllPages(Site site)
        {
            var currentPages = allDescendants(site, null);

            if (site.Parent != null)
                currentPages = addParentPages(currentPages, site, site.Parent);

            return currentPages;
        }

        /// <summary>
        /// Adds pages of the parent site, then of each further ancestor, whose UUID is not already
        /// present, so a page in a nearer site hides the same UUID further up. If the child has
        /// UUID x and the parent has x and y, only y is cloned. Clones keep FullName, record the
        /// parent in OriginalSite, take the child site's name and are marked not localized.
        /// </summary>
        protected virtual IEnumerable<Page> addParentPages(IEnumerable<Page> pages, Site site, Site parent)
        {
            var parentPages = allDescendants(parent, null)
                .Where(it => !pages.Any(p => p.UUID == it.UUID))
                .Select(it => {
                    var page = it.Clone();
                    page.FullName = it.FullName;

                    page.OriginalSite = parent.FullName;
                    page.SiteName = site.FullName;
                    page.IsLocalized = false;
                    return page;
                }).ToList();

            if (parentPages.Any())
                pages = pages.Union(parentPages);

            if (parent.Parent != null)
                pages = addParentPages(pages, site, parent.Parent);

            return pages;
        }

        public override void Save(Page item)
        {
            // A nameless page is accepted only when it is a dummy with a title, in which case its
            // UUID is built from the title; otherwise the save throws.
            if(string.IsNullOrEmpty(item.Name))
            {
                if(item.IsDummy && !string.IsNullOrEmpty(item.PageTitle))
                    item.UUID = item.PageTitle.FormatAsClassname("-").ToLower();
                else
                    throw new Exception("Page must have name defined.");
            }

            item.SetFullName();

            base.Save(item);

            // After the file is stored, Dynamic and Internal pages have their endpoint updated on
            // the dynamic endpoint data source against the actual site.
            if(item.PageType == PageType.Dynamic || item.PageType == PageType.Internal)
            {
                var site = new Site(item.SiteName).AsActual();
                var dynamicPageService = Environment.GetService<Routing.DynamicEndpointDataSource>();
                dynamicPageService.UpdatePageEndpoint(site, item);
            }
        }

        public virtual Page CreateSubPages(Page dummy)
        {                        
            var uid = dummy.UUID;

            if (string.IsNullOrEmpty(uid))
                uid = UserKeyGenerator.CheckUserKey(dummy.PageTitle).ToLower();

            dummy.Layout = SubPageLayoutPrefix + uid;

            var layout = new Layout(new Site(dummy.SiteName), dummy.Layout).AsActual();

            // The layout is created only when missing, so an existing SubPages_ layout file is
            // left untouched.
            if(layout == null)
            {
                layout = new Layout(new Site(dummy.SiteName), dummy.Layout);
                layout.Save();

                using(var file = File.CreateText(layout.GetDataFilePath()))
                {
                    file.WriteLine(@"
    @{
        Layout = ""BaseLayout"";
    }
    <div class=""subpage-layout"">     
        <div class=""subpage-left"">");
                    // The doubled braces are escapes in the format string, so for uid "news" this
                    // writes {ModuleKey = "news"} as the DevMenu component argument.
                    file.WriteLine(@"         @(await Html.RenderComponentAsync<Elvavex.WebModules.Components.DevMenu>(RenderMode.ServerPrerendered, new {{ModuleKey = ""{0}""}}))", uid);
                    file.WriteLine(@"
        </div>
        <div class=""subpage-right"">
            @RenderBody()
        </div>
        <div class=""cl""></div>
    </div>     ");
                }
            }

            var page = CreateNewPage(dummy);           
            return page;
        }

        public Page CreateNewPage(Page dummy)
        {
            if(string.IsNullOrEmpty(dummy.Name))
            {
                dummy.UUID = UserKeyGenerator.CheckUserKey(dummy.PageTitle).ToLower();
                dummy.FullName = dummy.CombineFullName(dummy.GetRelativePaths().ToArray());                
            }
            
            var site = new Site(dummy.SiteName);
            // FullName falls back to Name when unset. If a page already exists under that name,
            // creation throws.
            var page = new Page(site, dummy.FullName ??= dummy.Name).AsActual();

            if (page != null)
                throw new Exception("Stránka s názvem '" + dummy.Name + "' již existuje. Zadejte jiný název.");

            var layouts = layoutService.All(new Layout(site, "*"));
            // A page without a layout takes the first layout of its site, or none if the site has
            // no layouts.
            dummy.Layout = string.IsNullOrEmpty(dummy.Layout) ? layouts.FirstOrDefault()?.Name : dummy.Layout;
            dummy.Save();

            return dummy.AsActual();
        }

        public string GetViewPath(Page item) => GetRelativeDataFilePath(item);
    }    
}
