/*
 * Renders admin pages with bUnit next to the example host, finds them by key through
 * AdminPageService, and checks the sidebar that SidebarService builds. The constructor registers
 * two extra pages, a language content grid and a component page, and renders the ModalHost that
 * shows the dialogs those pages open. Tests add, sort, page and delete grid rows through the
 * dialogs, and open a component page with request parameters. Others list the sidebar items in
 * order and request admin routes over HTTP to check the prerendered markup and the login redirect.
 */
using Bunit;
using Elvavex.Authentication;
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Contents;
using Elvavex.Web.Models.SideBar;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Admin pages found by their key and the sidebar, beside the example's services. The test
    /// registers the pages as a host would.
    /// </summary>
    [Collection("host")]
    public class AdminTests : ExampleBunitBase
    {
        /// <summary>
        /// The rendered ModalHost, kept so that tests can press the buttons of the dialogs the
        /// pages open.
        /// </summary>
        private readonly IRenderedComponent<ModalHost> modal;

        public AdminTests(ExampleHost host) : base(host)
        {
            // AdminPageService and the key factory are registered in the bUnit container so that
            // page() can resolve the pages from it.
            bunit.Services.AddTransient<AdminPageService>();
            bunit.Services.AddTransient<KeyDependencyFactory<IAdminPageService, string>>();
            // The pages take the example's services (the fallback is not seen by factories).
            var services = scope.ServiceProvider;
            // The factory lambdas ignore p and build the pages from the example scope's provider.
            bunit.Services.AddTransient<IAdminPageService>(p => new ContentGridAdminPageService<Language>(services, "languages", "languages"));
            bunit.Services.AddTransient<IAdminPageService>(p => new ComponentAdminPageService<GreetingPage>("greeting", "Pozdrav", services.GetService<IElvavexAuthService>()));
            // Rendered once for each test, before any page, so that dialogs opened later appear in
            // it.
            modal = bunit.Render<ModalHost>();
        }

        /// <summary>
        /// Resolves a page by its key from the pages registered above.
        /// </summary>
        private IAdminPageService page(string key) => bunit.Services.GetRequiredService<AdminPageService>().GetPageService(key);

        [Fact]
        public void ExampleMessagesPage_AddsARecord_SortsByAColumnAndPages()
        {
            // Empties the messages table first, so the counts and order below depend only on the
            // five subjects saved next.
            using (var ctx = RepositoryDbContext.Create("base"))
            {
                ctx.Set<Message>().RemoveRange(ctx.Set<Message>());
                ctx.SaveChanges();
            }
            foreach (var subject in new[] { "Echo", "Alfa", "Delta", "Bravo", "Foxtrot" })
                new Message { Subject = subject }.Save();
            // The messages page comes from the example's own services, not from the pages
            // registered above.
            var messages = scope.ServiceProvider.GetRequiredService<AdminPageService>().GetPageService("messages");
            var body = bunit.Render(messages.Body);
            var head = bunit.Render(messages.Head);
            string[] subjects() => body.FindAll("tbody td.dev-grid-col-Subject").Select(td => td.TextContent.Trim()).ToArray();

            Assert.Equal("Zprávy", head.Find("h1").TextContent);
            head.Find(".admin-page-button-new").Click();
            // Confirming without recipients fails validation. The editor stays open and the error
            // appears in a message window, which must be closed before the recipients are filled
            // in.
            modal.Find("input[name=Subject]").Change("Charlie");
            modal.FindAll("button").First(b => b.TextContent == "Potvrdit").Click();
            Assert.Contains("Příjemci musí být vyplněni", modal.Find(".modal-error").TextContent);
            modal.FindAll("button").First(b => b.TextContent == "Zavřít").Click();
            modal.Find("[name=Recipients]").Change("info@example.test");
            modal.FindAll("button").First(b => b.TextContent == "Potvrdit").Click();
            // There are six rows now, the five saved plus the new one, and the stats show the
            // first five of six.
            Assert.Equal("1 - 5 z 6", body.Find(".page-stats").TextContent);

            // Sorting by Subject puts the new Charlie third and moves Foxtrot to the second page.
            body.Find("th.dev-grid-col-Subject a").Click();
            Assert.Equal(new[] { "Alfa", "Bravo", "Charlie", "Delta", "Echo" }, subjects());
            body.Find(".page-next").Click();
            Assert.Equal(new[] { "Foxtrot" }, subjects());
        }

        [Fact]
        public void ContentGridPage_DeletesTheSelectedRows()
        {
            // The row is saved with a known UUID, so its deletion can be checked in the database
            // afterwards.
            new Language { UUID = "ad-1", LanguageName = "Islandština" }.Save();
            var languages = page("languages");
            var body = bunit.Render(languages.Body);
            var head = bunit.Render(languages.Head);
            // The head shows no buttons before a row is selected; the delete button is looked up
            // only after a checkbox is ticked.
            Assert.Empty(head.FindAll(".admin-page-buttons button"));

            body.FindAll("tbody tr").Single(tr => tr.TextContent.Contains("Islandština")).QuerySelector("input[type=checkbox]").Change(true);
            head.Find(".admin-page-button-delete").Click();
            // Deleting asks for confirmation, and the confirming button of that dialog is pressed.
            modal.FindAll("button").First(b => b.TextContent == "Ano").Click();

            using var ctx = RepositoryDbContext.Create("base");
            Assert.Null(ctx.GetByUUID<Language>("ad-1"));
            // The grid redraws after the delete, so its markup no longer contains the row.
            Assert.DoesNotContain("Islandština", body.Markup);
        }

        [Fact]
        public void ComponentPage_OpensByKeyWithItsHeadAndBody()
        {
            var greeting = page("greeting");
            // RequestParameters set before rendering reach GreetingPage, which joins them with
            // slashes.
            greeting.RequestParameters = new[] { "a", "b" };

            var body = bunit.Render(greeting.Body);
            var head = bunit.Render(greeting.Head);

            Assert.Equal("a/b", body.Find(".greeting").TextContent);
            Assert.Equal("Pozdrav", head.Find("h1").TextContent);
        }

        [Fact]
        public void Sidebar_ListsTheItemsOfItsServicesInTheirOrder()
        {
            // The services are added out of order. The expected list puts the -1 item first and
            // the two items with 5 last, around the example's own items, so the items follow the
            // order value and not the order of insertion.
            var first = new SideBarItemService(-1, new SidebarItem { Text = "Obsah" });
            var last = new SideBarItemService(5, new SidebarItem { Text = "Nastavení" }, new SidebarItem { Text = "Uživatelé" });
            // ItemServices is static and shared across tests, so the finally block removes both
            // services again.
            SidebarService.ItemServices.Add(last);
            SidebarService.ItemServices.Add(first);
            try
            {
                var items = host.Services.GetRequiredService<SidebarService>().GetSidebarItems().Select(it => it.Text);
                Assert.Equal(new[] { "Obsah", "Jít na stránky", "Dashboard", "Správce souborů", "Jazyky", "Zprávy", "Nastavení", "Uživatelé" }, items);
            }
            finally
            {
                SidebarService.ItemServices.Remove(first);
                SidebarService.ItemServices.Remove(last);
            }
        }

        [Fact]
        public async Task EverySidebarItemOfTheAdmin_OpensItsPage()
        {
            var client = await host.LoginAsync("admin.sidebar", AccountDbContextVersions.SytemAdminRole);
            // Every admin link in the sidebar must give a page whose main element is not empty.
            foreach (var item in host.Services.GetRequiredService<SidebarService>().GetSidebarItems().Where(it => it.To.StartsWith("admin/")))
                Assert.DoesNotMatch("<main class=\"admin-page\">\\s*</main>", await client.GetStringAsync("/" + item.To));
        }

        [Fact]
        public async Task AdminRoute_PrerendersSidebarAndGridForAnAdminOnly()
        {
            var client = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var anonymous = await client.GetAsync("/admin/languages");
            // An anonymous request to an admin route is redirected to the login page.
            Assert.Equal("/auth/login", anonymous.Headers.Location.AbsolutePath);

            client = await host.LoginAsync("admin.page", AccountDbContextVersions.AdminRole);
            var html = await client.GetStringAsync("/admin/languages");
            // The prerendered HTML already contains the sidebar link and the grid markup.
            Assert.Contains("<a href=\"admin/languages\">Jazyky</a>", html);
            Assert.Contains("class=\"dev-grid\"", html);
        }

        /// <summary>
        /// An admin page that shows its request parameters.
        /// </summary>
        public class GreetingPage : AdminPageBase
        {
            protected override void BuildRenderTree(RenderTreeBuilder builder)
            {
                builder.OpenElement(0, "p");
                builder.AddAttribute(1, "class", "greeting");
                // Null parameters render an empty paragraph.
                builder.AddContent(2, string.Join("/", RequestParameters ?? Array.Empty<string>()));
                builder.CloseElement();
            }
        }
    }
}
