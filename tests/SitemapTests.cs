/*
 * Builds the sitemap of the base site with services from fresh scopes. It checks that static pages
 * appear as absolute URLs under the example host, each with a LastModified. A page whose route has
 * a placeholder and an unpublished page must be left out. Pages created here stay in the shared
 * host, so their names share a sitemap- prefix that the last check looks for.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The sitemap model of the example's site base.
    /// </summary>
    [Collection("host")]
    public class SitemapTests
    {
        private readonly ExampleHost host;

        public SitemapTests(ExampleHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Each call resolves from a new scope, so the page manager and the sitemap service share
        /// no scoped state.
        /// </summary>
        private T Service<T>() => host.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        [Fact]
        public void GetSitemap_ListsStaticPagesAsAbsoluteUrlsWithLastChange()
        {
            var sitemap = Service<SitemapService>().GetSitemap(new Site("base").AsActual());

            var urls = sitemap.SitemapItems.Select(it => it.Url).ToList();
            Assert.Contains("https://www.example.test/", urls);
            Assert.Contains("https://www.example.test/about", urls);
            Assert.All(sitemap.SitemapItems, it => Assert.NotNull(it.LastModified));
        }

        [Fact]
        public void GetSitemap_SkipsPagesWithPlaceholderAndUnpublishedPages()
        {
            var pages = Service<IPageManager>();
            var site = new Site("base");
            // A route with an {id} placeholder has no single URL, and the test expects no entry
            // for this page.
            pages.CreateNewPage(new Page(site, "sitemap-detail", null) { PageTitle = "Detail", PageType = PageType.Dynamic, RouteUrl = "{id}" });
            // CreateNewPage returns the created page, which is passed straight to Unpublish.
            pages.Unpublish(pages.CreateNewPage(new Page(site, "sitemap-draft", null) { PageTitle = "Draft", PageType = PageType.Dynamic }));

            var urls = Service<SitemapService>().GetSitemap(site.AsActual()).SitemapItems.Select(it => it.Url).ToList();

            Assert.Contains("https://www.example.test/about", urls);
            Assert.DoesNotContain(urls, it => it.Contains("sitemap-"));
        }
    }
}
