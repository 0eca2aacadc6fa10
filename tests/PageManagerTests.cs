/*
 * Exercises the file-based page store behind IPageManager. Creating a page writes page.json under
 * the site's Pages folder and publishes a route through DynamicEndpointDataSource, so the page is
 * reachable over HTTP at once. Further tests cover rebuilding the routes, parsing page paths,
 * theme data paths, sub-page listing, pages a child site inherits and the layout that
 * CreateSubPages generates. Pages created here stay in the shared example data for later tests in
 * the "host" collection.
 */
using System.Net;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The file page store, through the IPageManager the example registers.
    /// </summary>
    [Collection("host")]
    public class PageManagerTests
    {
        private readonly ExampleHost host;

        public PageManagerTests(ExampleHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Each call creates a new scope and resolves T from it, so two services taken here do not
        /// share scoped instances.
        /// </summary>
        private T Service<T>() => host.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        [Fact]
        public async Task CreateNewPage_StoresKeyedPageRoutesItAndUnpublishRemovesTheRoute()
        {
            var client = host.CreateClient();
            var pages = Service<IPageManager>();
            var site = new Site("base");
            var routes = Service<Routing.DynamicEndpointDataSource>();
            // The endpoint list, its count and the change token are captured before the page
            // exists, so their later state shows how the route was added.
            var published = routes.Endpoints;
            var count = published.Count;
            var changed = routes.GetChangeToken();

            // With no name given, the name comes from the title: "Naše služby" loses its
            // diacritics, is lowercased and is joined with a hyphen, giving nase-sluzby. With no
            // layout given, BaseLayout is set.
            var page = pages.CreateNewPage(new Page(site, null, null) { PageTitle = "Naše služby", PageType = PageType.Dynamic });

            Assert.Equal("nase-sluzby", page.Name);
            Assert.Equal("BaseLayout", page.Layout);
            Assert.True(File.Exists(Path.Combine(host.CmsData, "Sites/base/Pages/nase-sluzby/page.json")));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/nase-sluzby")).StatusCode);
            // The route comes in a new list with a new token; the list that readers hold stays as it was.
            Assert.True(changed.HasChanged);
            Assert.Equal(count, published.Count);

            // Unpublish takes the route away at once, so the same URL then answers 404.
            pages.Unpublish(page);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/nase-sluzby")).StatusCode);

            // A second page with the same title derives the same name and is refused. The
            // exception message is checked by a fixed fragment.
            var ex = Assert.Throws<Exception>(() => pages.CreateNewPage(new Page(site, null, null) { PageTitle = "Naše služby" }));
            Assert.Contains("již existuje", ex.Message);
        }

        [Fact]
        public void Routes_HaveAChangeTokenBeforeTheFirstRead_AndAFailedBuildIsTriedAgain()
        {
            // A source built without arguments already has a change token before Endpoints is
            // read.
            Assert.NotNull(new Routing.DynamicEndpointDataSource().GetChangeToken());

            // A route builder without the DynamicPage endpoint fails the build.
            var builder = new Moq.Mock<Microsoft.AspNetCore.Routing.IEndpointRouteBuilder>();
            builder.Setup(it => it.DataSources).Returns(new List<Microsoft.AspNetCore.Routing.EndpointDataSource>());
            // The mocked builder lists no data sources, so the build cannot find the DynamicPage
            // endpoint. Reading Endpoints twice shows the failure comes again on the second read,
            // rather than an empty list being kept.
            var routes = new Routing.DynamicEndpointDataSource(builder.Object, null);
            Assert.Throws<Exception>(() => routes.Endpoints);
            Assert.Throws<Exception>(() => routes.Endpoints);
        }

        [Fact]
        public void ParseFromPath_AFileDirectlyUnderPagesIsNoPage()
        {
            var pages = Service<Elvavex.Web.Services.PageService>();
            // A page.json inside a page folder parses to that folder's page name. One lying
            // directly under Pages gives null.
            Assert.Equal("about", pages.ParseFromPath("Sites/base/Pages/about/page.json").FullName);
            Assert.Null(pages.ParseFromPath("Sites/base/Pages/page.json", false));
        }

        [Fact]
        public void ThemeDataFile_SitsInTheThemeFolder()
        {
            // The cast reaches GetDataFilePath on the file store base, which places theme.data
            // inside the theme's own folder.
            var themes = (Elvavex.Persistency.FilePersistableServiceBase<Theme>)Service<Elvavex.Persistency.IPersistableService<Theme>>();
            Assert.Equal(Path.Combine(host.CmsData, "Sites", "base", "Themes", "dark", "theme.data"), themes.GetDataFilePath(new Theme(site: new Site("base"), "dark")));
        }

        [Fact]
        public void SubPages_ListChildrenAndChildSiteInheritsParentPages()
        {
            var pages = Service<IPageManager>();
            var site = new Site("base");
            var about = new Page(site, "about").AsActual();
            // history is created under about, which already has team in the example data. The
            // names are sorted, because the order SubPages returns them in is not tested.
            pages.CreateNewPage(new Page(site, "history", about) { PageTitle = "History" });

            Assert.Equal(new[] { "about/history", "about/team" }, pages.SubPages(site, about).Select(it => it.FullName).OrderBy(it => it));

            // The child site lists base's about page as its own: SiteName is the child and
            // OriginalSite is the parent.
            var inherited = pages.AllPages(new Site("base~en")).Single(it => it.FullName == "about");
            Assert.Equal("base", inherited.OriginalSite);
            Assert.Equal("base~en", inherited.SiteName);
            Assert.DoesNotContain(pages.AllPages(new Site("base~en")), it => it.FullName == "home" && it.OriginalSite == "base");
        }

        [Fact]
        public void CreateSubPages_GeneratesTheSubPageLayoutOnce()
        {
            var pages = Service<IPageManager>();
            var page = pages.CreateSubPages(new Page(new Site("base"), null, null) { PageTitle = "Produkty" });

            // The layout name is SubPageLayoutPrefix plus the page name. Its generated Razor file
            // sets BaseLayout as its own layout.
            Assert.Equal(PageManager.SubPageLayoutPrefix + "produkty", page.Layout);
            var layoutFile = Path.Combine(host.CmsData, "Sites/base/Layouts/SubPages_produkty/SubPages_produkty.cshtml");
            Assert.Contains("Layout = \"BaseLayout\"", File.ReadAllText(layoutFile));
        }

        [Fact]
        public async Task CreateSubPages_PageAndItsSubPageRenderTheSubPagesMenu()
        {
            var pages = Service<IPageManager>();
            var site = new Site("base");
            var page = pages.CreateSubPages(new Page(site, null, null) { PageTitle = "Služby", PageType = PageType.Dynamic });
            // The sub page takes the new page as its parent and the same generated layout, so both
            // URLs render that layout's menu with the link to /sluzby/opravy.
            pages.CreateNewPage(new Page(site, null, page) { PageTitle = "Opravy", PageType = PageType.Dynamic, Layout = page.Layout });

            var client = host.CreateClient();
            foreach (var url in new[] { "/sluzby", "/sluzby/opravy" })
                Assert.Contains("<a href=\"/sluzby/opravy\">Opravy</a>", await client.GetStringAsync(url));
        }
    }
}
