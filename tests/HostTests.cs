/*
 * Drives the example host end to end through its in-memory HTTP client and its service container,
 * and checks what a browser receives: start-up seeding, CMS static files, page rendering with SEO
 * head output, child sites, error pages and the login form post. Every test gets the same
 * ExampleHost through the "host" collection, so xUnit runs these tests one after another. Files
 * and pages that one test writes stay in the shared data for the tests that follow. That is why
 * each test creates its content under names that no other test uses.
 */
using System.Net;
using Elvavex.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Start, CMS static files, pages, child sites, error pages and login through the example host, as a
    /// browser reaches them.
    /// </summary>
    [Collection("host")]
    public class HostTests
    {
        /// <summary>
        /// The shared host. Its CmsData folder holds the site data that the tests read and write.
        /// </summary>
        private readonly ExampleHost host;

        public HostTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task Start_SeedsRoles_AndPagesRenderTemplateViewHeadAndBreadcrumbs()
        {
            var client = host.CreateClient();
            // The request to "/" comes before the role checks, so the host is already running when
            // the scope below queries the Identity stores.
            var response = await client.GetAsync("/");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);

            using (var scope = host.Services.CreateScope())
            {
                // ASP.NET Core Identity registers RoleManager and UserManager as scoped, so they
                // are taken from a created scope that is disposed after the checks.
                var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
                Assert.NotNull(await roles.FindByNameAsync(AccountDbContextVersions.SytemAdminRole));
                Assert.NotNull(await roles.FindByNameAsync(AccountDbContextVersions.AdminRole));
                var users = scope.ServiceProvider.GetRequiredService<UserManager<AccountUser>>();
                // The seeded account must exist. A null user would make IsInRoleAsync throw
                // instead of failing the assertion.
                var seeded = await users.FindByNameAsync("admin.one");
                Assert.True(await users.IsInRoleAsync(seeded, AccountDbContextVersions.SytemAdminRole));
            }

            var home = await response.Content.ReadAsStringAsync();
            Assert.Contains("Welcome to the example site.", home);
            // The home page's TemplateView block shows up by its wrapper class, and styles arrive
            // as a link into the bundles folder under Cms_Data/~contents.
            Assert.Contains("dynamic-page-block-TemplateView", home);
            Assert.Contains("<link rel=\"stylesheet\" href=\"/Cms_Data/~contents/bundles/", home);
            Assert.Contains("<title>Home</title>", home);
            // The home head holds the title, a canonical URL on the configured host and WebSite
            // structured data. The nested team page below shows the reverse: a BreadcrumbList and
            // no WebSite entry.
            Assert.Contains("<link rel=\"canonical\" href=\"https://www.example.test/\" />", home);
            Assert.Contains("\"@type\": \"WebSite\"", home);
            Assert.DoesNotContain("BreadcrumbList", home);
            // The script bundle URL is cut out of the home markup and then fetched. Its body,
            // trimmed of surrounding whitespace, must equal the minified script exactly.
            var bundle = System.Text.RegularExpressions.Regex.Match(home, "/Cms_Data/~contents/bundles/[^\"]+\\.js").Value;
            Assert.Equal("window.exampleSite={started:!0};", (await client.GetStringAsync(bundle)).Trim());

            var about = await client.GetStringAsync("/about");
            Assert.Contains("<meta name=\"description\" content=\"About the example site\" />", about);

            // Runs of whitespace are collapsed to single spaces, so the JSON-LD matches however it
            // is indented across lines.
            var team = System.Text.RegularExpressions.Regex.Replace(await client.GetStringAsync("/about/team"), "\\s+", " ");
            Assert.Contains("\"@type\": \"BreadcrumbList\"", team);
            // Breadcrumb positions run from 1 at Home, through 2 at /about, to 3 at /about/team,
            // and each item is an absolute URL on the same host.
            Assert.Contains("\"position\": 1, \"name\": \"Home\", \"item\": \"https://www.example.test/\"", team);
            Assert.Contains("\"position\": 2, \"name\": \"About us\", \"item\": \"https://www.example.test/about\"", team);
            Assert.Contains("\"position\": 3, \"name\": \"Our team\", \"item\": \"https://www.example.test/about/team\"", team);
            Assert.DoesNotContain("\"@type\": \"WebSite\"", team);
        }

        [Fact]
        public async Task CmsStaticFiles_ServeThemeFilesButNotJson()
        {
            var client = host.CreateClient();
            // A theme stylesheet under Cms_Data is served with status 200 and the text/css media
            // type.
            var css = await client.GetAsync("/Cms_Data/Sites/base/Themes/default/site.css");
            Assert.Equal(HttpStatusCode.OK, css.StatusCode);
            Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);

            // theme.json sits in the same folder as site.css, yet it answers 404, so JSON is not
            // served from the theme folder.
            var json = await client.GetAsync("/Cms_Data/Sites/base/Themes/default/theme.json");
            Assert.Equal(HttpStatusCode.NotFound, json.StatusCode);
        }

        [Fact]
        public async Task ChildSite_AnswersUnderItsSitePath()
        {
            var client = host.CreateClient();
            // The base site answers at "/" and the child site en at "/en", each with its own home
            // title.
            Assert.Contains("<title>Home</title>", await client.GetStringAsync("/"));
            Assert.Contains("<title>Welcome</title>", await client.GetStringAsync("/en"));

            // A theme of the child site alone has only its own styles.
            var dir = Directory.CreateDirectory(Path.Combine(host.CmsData, "Sites/base/Sites/en/Themes/only-en")).FullName;
            File.WriteAllText(Path.Combine(dir, "theme.json"), "{ \"UUID\": \"only-en\" }");
            File.WriteAllText(Path.Combine(dir, "en.css"), "body{}");
            // "base~en" names the child site stored at Sites/base/Sites/en. AsActual loads the
            // theme written above, and its styles are then compared by file name.
            Assert.Equal(new[] { "en.css" }, new Theme(new Elvavex.Sites.Site("base~en"), "only-en").AsActual().GetStyles().Select(it => it.Name));
        }

        [Fact]
        public async Task Layout_OfOneNameInTwoSites_EachSiteRendersItsOwn()
        {
            // Writes a layout folder holding a layout.json with the UUID and a Razor file of the
            // same name. For example, SiteMark under Sites/base gives
            // Sites/base/Layouts/SiteMark/SiteMark.cshtml.
            void layout(string folder, string name, string body)
            {
                var dir = Directory.CreateDirectory(Path.Combine(host.CmsData, folder, "Layouts", name)).FullName;
                File.WriteAllText(Path.Combine(dir, "layout.json"), "{ \"UUID\": \"" + name + "\" }");
                File.WriteAllText(Path.Combine(dir, name + ".cshtml"), body);
            }
            // The page's layout (in base only) names its own layout, which each site holds.
            layout("Sites/base", "SiteMarkPage", "@{ Layout = \"SiteMark\"; }@RenderBody()");
            // The same layout name is written in the parent folder and in the child site's folder,
            // each with a marker text that shows which copy rendered.
            layout("Sites/base", "SiteMark", "<p>layout of base</p>@RenderBody()");
            layout("Sites/base/Sites/en", "SiteMark", "<p>layout of en</p>@RenderBody()");
            // A published page named sitemark is saved in both sites with the base-only
            // SiteMarkPage layout, through a page manager taken from a new scope.
            using (var scope = host.Services.CreateScope())
                foreach (var site in new[] { "base", "base~en" })
                    scope.ServiceProvider.GetRequiredService<IPageManager>().Save(new Page(new Elvavex.Sites.Site(site), "sitemark") { PageType = PageType.Dynamic, Layout = "SiteMarkPage", IsPublished = true });
            var client = host.CreateClient();
            // /sitemark must show the base copy and /en/sitemark the en copy, so the inner Layout
            // = "SiteMark" is resolved in the site that renders the page.
            Assert.Contains("layout of base", await client.GetStringAsync("/sitemark"));
            Assert.Contains("layout of en", await client.GetStringAsync("/en/sitemark"));
        }

        [Fact]
        public void PageSeo_KeepsATitleSetEarlierInTheRequest_AndElseTakesTheMetaTitle()
        {
            using var scope = host.Services.CreateScope();
            // FrontHtmlService is resolved from a scope and called directly, with no HTTP request
            // involved.
            var front = scope.ServiceProvider.GetRequiredService<Elvavex.Web.Services.FrontHtmlService>();
            var site = new Elvavex.Sites.Site("base").AsActual();
            var page = new Page(site, "about") { PageTitle = "About us", HtmlMeta = new HtmlMeta { HtmlTitle = "About the example" } };
            var earlier = new Elvavex.Web.Models.Mvc.FrontSeo { HtmlTitle = "Set by a component", Canonical = "https://www.example.test/about" };
            // When a title set earlier in the request is passed as the second argument, SetPageSeo
            // leaves it as the title.
            front.SetPageSeo(earlier, earlier.HtmlTitle, page, site);
            Assert.Equal("Set by a component", earlier.GetHtmlTitle());
            var none = new Elvavex.Web.Models.Mvc.FrontSeo { Canonical = "https://www.example.test/about" };
            // When that argument is null, the title comes from the page's HtmlMeta.HtmlTitle
            // ("About the example") and not from its PageTitle ("About us").
            front.SetPageSeo(none, null, page, site);
            Assert.Equal("About the example", none.GetHtmlTitle());
        }

        [Fact]
        public async Task ErrorPages_UnknownUrlAnswers404_AndAThrowingPage500()
        {
            var client = host.CreateClient();
            // An unknown path gives status 404 with the site's error page, recognised by its
            // heading text.
            var response = await client.GetAsync("/no-such-page");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains("NEBYLA NALEZENA", await response.Content.ReadAsStringAsync());

            using (var scope = host.Services.CreateScope())
            {
                // A dynamic page with a block type that does not exist. Rendering it fails, and
                // the host answers 500 with its page-error body.
                var broken = new Page(new Elvavex.Sites.Site("base"), "broken") { PageType = PageType.Dynamic, Layout = "BaseLayout" };
                broken.DynamicItems.Add(new DynamicPageItem { TypeName = "NoSuchBlock" });
                scope.ServiceProvider.GetRequiredService<IPageManager>().Save(broken);
            }
            var failed = await client.GetAsync("/broken");
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            Assert.Contains("CHYBA STRÁNKY", await failed.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Login_WithWrongPasswordRedirectsWithError_AndWithRightOneLogsIn()
        {
            using (var scope = host.Services.CreateScope())
            {
                var auth = scope.ServiceProvider.GetRequiredService<Elvavex.Authentication.IElvavexAuthService>();
                // The user is created through the CMS auth service with the admin role, so the
                // logins below have a known password.
                await auth.CreateUserAsync("tester", "tester@example.test", "Tester", "Secret123", admin: true, roleNames: new[] { AccountDbContextVersions.AdminRole });
            }
            // Auto redirects are turned off, so each 302 and its Location header can be read
            // instead of being followed.
            var client = host.CreateClient(new Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            // A wrong password answers with a redirect whose target gains loginError=1.
            var wrong = await client.PostAsync("/post-login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "tester", ["password"] = "bad" }));
            Assert.Equal(HttpStatusCode.Redirect, wrong.StatusCode);
            Assert.Contains("loginError=1", wrong.Headers.Location.ToString());
            // From a page whose query repeats a parameter, each value stays its own parameter.
            var fromPage = new HttpRequestMessage(HttpMethod.Post, "/post-login") { Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "tester", ["password"] = "bad" }) };
            // The Referer query repeats tag. The Location keeps both values in order and appends
            // loginError=1 after them.
            fromPage.Headers.Referrer = new Uri("http://localhost/about?tag=a&tag=b");
            Assert.Equal("http://localhost/about?tag=a&tag=b&loginError=1", (await client.SendAsync(fromPage)).Headers.Location.ToString());

            // After a successful login, the redirect query parameter becomes the Location exactly,
            // here /auth/info.
            var right = await client.PostAsync("/post-login?redirect=/auth/info", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "tester", ["password"] = "Secret123" }));
            Assert.Equal(HttpStatusCode.Redirect, right.StatusCode);
            Assert.Equal("/auth/info", right.Headers.Location.ToString());
        }
    }
}
