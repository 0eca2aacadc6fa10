/*
 * Checks the front components in two ways: the prerendered HTML that the example host serves for
 * /components, to an anonymous visitor and to a sysadmin, and single components rendered in bunit
 * with the services the example registers. The bunit field and the scope field come from
 * ExampleBunitBase. requestInfo pushes a site, page and admin flag into FrontRequestInfoService
 * before a component that reads it is rendered. The xUnit collection "host" makes these tests
 * share the ExampleHost with the other test classes and run one after another. Because of that,
 * tests that change shared state (the debug flag, stored blocks, view files) write under their own
 * names or put the state back.
 */
using System.Net;
using Bunit;
using Elvavex.Authentication;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The front components: prerendered on the example's components page, and in bunit with the
    /// services the example registers.
    /// </summary>
    [Collection("host")]
    public class BlazorTests : ExampleBunitBase
    {
        public BlazorTests(ExampleHost host) : base(host)
        {
            // In loose mode a JS call with no planned result returns a default value instead of
            // throwing, so components that call JS while rendering do not fail these tests.
            bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        }

        /// <summary>
        /// The circuit's request state, as the app component hands it to FrontRequestInfoService.
        /// </summary>
        private FrontRequestInfo requestInfo(bool admin = false)
        {
            // Site "base" and page "components" match the page the HTTP tests request; the admin
            // flag decides whether editable components render their edit controls.
            var info = new FrontRequestInfo { SiteName = "base", PageName = "components", IsAdmin = admin };
            // ForceState sets the service's state directly, as the app component would for a
            // circuit, so components resolved through this scope read this info without a request.
            scope.ServiceProvider.GetRequiredService<FrontRequestInfoService>().ForceState(info);
            return info;
        }

        [Fact]
        public async Task ComponentsPage_PrerendersTheFrontComponents()
        {
            // The client talks to the in-memory test server, so the page below is the real
            // prerender of the app, circuit markers included.
            var client = host.CreateClient();
            var html = await client.GetStringAsync("/components");

            // The breadcrumb holds the home link, the separator span and the current page, in that
            // order, with nothing between them.
            Assert.Contains("<a class=\"nav-item symbol-home\" href=\"/\">Home</a><span class=\"nav-odd\">&nbsp;&gt;&nbsp;</span><a class=\"nav-item symbol-page\" href=\"/components\">Components</a>", html);
            // Language selector: the current site "base" carries the active class and links to the
            // unprefixed URL, while the "en" site links to the same page under /en.
            Assert.Contains("<a href=\"/components\" class=\"site-base active\"", html);
            Assert.Contains("<a href=\"/en/components\" class=\"site-en \"", html);
            // The label is rendered with an HTML comment that names its key and category ahead of
            // the text.
            Assert.Contains("<span><!-- Label: 'langselector-en' Category: 'front'  -->Example site (English)</span>", html);
            Assert.Contains("<dev-html-editor class=\"dev-html-editor    edit-hover\"><p>", html);
            // An anonymous visitor gets no dynamic-page editor markup; the sysadmin test asserts
            // that the same fragment is present.
            Assert.DoesNotContain("\"}--><div class=\"dynamic-page\">", html);
            Assert.Contains("<div class=\"templated-admin-page templated-admin-page-Welcome\"><section class=\"welcome\">", html);
            // The front info text appears only for a sysadmin (see the next test).
            Assert.DoesNotContain("Site: base", html);
            // These markers show that the components were prerendered as interactive server
            // components and that their persisted state was written into the page.
            Assert.Contains("<!--Blazor:{\"type\":\"server\"", html);
            Assert.Contains("<!--Blazor-Server-Component-State:", html);

            // The editor scripts are static web assets of the Elvavex.Core.Web library, so these
            // requests check that the host serves the library's _content path.
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/_content/Elvavex.Core.Web/js/tinymce/tinymce.min.js")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/_content/Elvavex.Core.Web/js/tinymce/themes/modern/theme.min.js")).StatusCode);
        }

        [Fact]
        public async Task ComponentsPage_ForASysadmin_ShowsFrontInfoAndTheEditorMenu()
        {
            // LoginAsync returns a client that carries the login of an account with the given
            // role.
            var client = await host.LoginAsync("components.sysadmin", AccountDbContextVersions.SytemAdminRole);

            var html = await client.GetStringAsync("/components");

            Assert.Contains("Site: base", html);
            Assert.Contains("Page: components", html);
            Assert.Contains("<component-a class=\"edit\" title=\"Upravit\"", html);
            Assert.Contains("\"}--><div class=\"dynamic-page\">", html);
            Assert.Contains("<button type=\"button\">Přidat</button>", html);
        }

        [Fact]
        public void HtmlEditor_ForAnAdmin_SavesTheEditToTheStoredHtmlBlock()
        {
            // Without the admin flag the block renders no edit control to click.
            requestInfo(admin: true);
            var editor = bunit.Render<Elvavex.Example.Components.ExampleHtmlBlock>(p => p.Add(it => it.SiteName, "base").Add(it => it.Code, "edited"));
            // "<p>Edit me</p>" is the body the block shows before the test saves anything under
            // the code "edited".
            Assert.Contains("<p>Edit me</p>", editor.Find("dev-html-editor").InnerHtml);

            // Order matters: edit switches to the textarea, Change sets its bound value, and save
            // writes that value to the stored block.
            editor.Find("component-a.edit").Click();
            editor.Find("textarea.tinymce-editor").Change("<p>New</p>");
            editor.Find("component-a.save").Click();

            // After saving, the component leaves editing mode, so no dev-editting element is left.
            Assert.Empty(editor.FindAll("dev-editting"));
            // The block is read back from storage through AsActual, which shows that the save
            // reached the store and not only the rendered markup.
            Assert.Equal("<p>New</p>", new Elvavex.Sites.HtmlBlock(new Elvavex.Sites.Site("base"), "edited").AsActual().Body);
            // A second render of the same site and code reads the stored body, not state kept by
            // the first instance.
            var reloaded = bunit.Render<Elvavex.Example.Components.ExampleHtmlBlock>(p => p.Add(it => it.SiteName, "base").Add(it => it.Code, "edited"));
            Assert.Contains("<p>New</p>", reloaded.Find("dev-html-editor").InnerHtml);
        }

        [Fact]
        public void TemplatedAdminPage_TakesTheHostTemplate_ElseTheView_ElseTheChildContent()
        {
            // The child content is the last fallback: it is rendered only when neither a host
            // template nor a site view of that name exists.
            RenderFragment child = b => b.AddMarkupContent(0, "<p>child</p>");
            // A site view that renders asynchronously, as a view does once it awaits anything.
            var dir = Directory.CreateDirectory(Path.Combine(this.host.CmsData, "Sites/base/Views/SlowView")).FullName;
            File.WriteAllText(Path.Combine(dir, "view.json"), "{ \"UUID\": \"SlowView\" }");
            // The Task.Delay makes the view finish rendering asynchronously, so its markup arrives
            // only after the first render.
            File.WriteAllText(Path.Combine(dir, "SlowView.cshtml"), "@{ await Task.Delay(50); }<p>slow view</p>");

            // HostTemplate is looked up as a host component in "{root}.Components", which is why
            // that class is declared in the Elvavex.Components namespace below.
            var host = bunit.Render<TemplatedAdminPage>(p => p.Add(it => it.CodeName, nameof(Elvavex.Components.HostTemplate)).Add(it => it.ChildContent, child));
            var view = bunit.Render<TemplatedAdminPage>(p => p.Add(it => it.CodeName, "SlowView").Add(it => it.SiteName, "base").Add(it => it.ChildContent, child));
            var none = bunit.Render<TemplatedAdminPage>(p => p.Add(it => it.CodeName, "NoSuchView").Add(it => it.SiteName, "base").Add(it => it.ChildContent, child));

            Assert.Contains("host template of HostTemplate", host.Markup);
            // WaitForAssertion retries until the delayed view output has been rendered; a plain
            // Assert here would see the markup from before the view finished.
            view.WaitForAssertion(() => Assert.Contains("<p>slow view</p>", view.Markup));
            Assert.Contains("<p>child</p>", none.Markup);
        }

        [Fact]
        public void DevViewComponent_WithoutTheView_RendersItsChildContent()
        {
            var view = bunit.Render<DevViewComponent>(p => p
                .Add(it => it.ViewName, "NoSuchView")
                .Add(it => it.SiteName, "base")
                .Add(it => it.ChildContent, (RenderFragment)(b => b.AddMarkupContent(0, "<p>fallback</p>"))));

            // With no view found, the child content is still wrapped in the component's own
            // dev-view element.
            view.MarkupMatches("<dev-view><p>fallback</p></dev-view>");
        }

        [Fact]
        public async Task JavascriptService_ChecksEverySegmentOfAPath()
        {
            // Only these two eval calls get planned results: the root object exists and the member
            // is undefined.
            bunit.JSInterop.Setup<string>("window.eval", "typeof(webTools)").SetResult("object");
            bunit.JSInterop.Setup<string>("window.eval", "typeof(webTools.afterRender)").SetResult("undefined");
            var js = new JavascriptService(bunit.JSInterop.JSRuntime, NullLogger<JavascriptService>.Instance);

            // The full path is false although its first segment is defined, so the result depends
            // on the typeof of the whole path and not only of its root.
            Assert.False(await js.CheckIsDefined("webTools.afterRender"));
            Assert.True(await js.CheckIsDefined("webTools"));
        }

        [Fact]
        public void NavigationParam_ReadsARepeatedParameterAsAnArrayOrAList()
        {
            // bunit's NavigationManager changes its Uri on NavigateTo without a browser, so
            // GetParam reads the query string of that URL.
            var navigation = bunit.Services.GetRequiredService<NavigationManager>();
            navigation.NavigateTo("/components?tag=a&tag=b");
            // A parameter repeated in the query (tag=a&tag=b) is collected in order into one array
            // or list.
            Assert.Equal(new[] { "a", "b" }, navigation.GetParam<string[]>("tag"));
            Assert.Equal(new List<string> { "a", "b" }, navigation.GetParam<List<string>>("tag"));
        }

        [Fact]
        public void MultifileUpload_ThroughTheExampleFileManager_HandsOnUploadEachAllowedFile()
        {
            var uploads = new List<string>();
            // The callback reads each accepted file as text and records "name: content", so the
            // list shows exactly which files reached OnUpload.
            var upload = bunit.Render<MultifileUpload>(p => p.Add(it => it.OnUpload, async (IFileUploadInfo file) =>
            {
                using (var reader = new StreamReader(file.OpenReadStream()))
                    uploads.Add(file.Name + ": " + await reader.ReadToEndAsync());
            }));

            // Two files go up in one selection: a text file and an .exe file.
            upload.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("hi", "a.txt"), InputFileContent.CreateFromText("MZ", "b.exe"));

            // Only a.txt reaches OnUpload; b.exe is refused before the callback and is reported in
            // the component's markup with the text "není povoleno".
            Assert.Equal(new[] { "a.txt: hi" }, uploads);
            Assert.Contains("b.exe: není povoleno", upload.Markup);
        }

        [Fact]
        public void DebugComponent_ShowsTheDebugLog_AndClearsIt()
        {
            // The debug service is shared through DebugHelper, so enabling it here affects every
            // test until the finally block turns it off.
            var debug = (DebugService)Elvavex.Helpers.DebugHelper.DebugService;
            debug.IsEnabled = true;
            try
            {
                Elvavex.Helpers.DebugHelper.Debug(this, "debug component entry");
                // The component is given the request info from requestInfo(), which also forces it
                // into FrontRequestInfoService.
                var component = bunit.Render<DebugComponent>(p => p.Add(it => it.RequestInfo, requestInfo()));
                Assert.Contains("debug component entry", component.Markup);

                // The component's only button clears the log, and the markup then shows "Log
                // cleared." in place of the entries.
                component.Find("button").Click();

                Assert.DoesNotContain("debug component entry", component.Markup);
                Assert.Contains("Log cleared.", component.Markup);

                // Parameters set again subscribe it once: one log entry re-renders it once.
                component.Render();
                // Each Render sets the parameters again. If that added a new log subscription each
                // time, the entry below would re-render the component three times instead of once.
                component.Render();
                var renders = component.RenderCount;
                Elvavex.Helpers.DebugHelper.Debug(this, "one more entry");
                // Exactly one extra render: the single log entry raised a single change
                // notification.
                Assert.Equal(renders + 1, component.RenderCount);
            }
            finally
            {
                // The finally block turns debugging off even when an assertion fails.
                debug.IsEnabled = false;
            }
        }

        [Fact]
        public void DevRenderFragmentComponent_ShowsTheFetchedContent()
        {
            // GetContent is awaited by the component, so the fetched fragment appears only after
            // the 10 ms delay.
            var component = bunit.Render<DevRenderFragmentComponent>(p => p.Add(it => it.GetContent, async () =>
            {
                await Task.Delay(10);
                return (RenderFragment)(b => b.AddMarkupContent(0, "<p>fetched</p>"));
            }));

            // The fetched fragment replaces the content inside the component's dev-renderfragment
            // element.
            component.WaitForAssertion(() => component.MarkupMatches("<dev-renderfragment><p>fetched</p></dev-renderfragment>"));
        }

        [Fact]
        public void DevNavigation_WithAHomeUrl_LinksHomeThere()
        {
            var nav = bunit.Render<DevNavigation>(p => p.Add(it => it.RequestInfo, requestInfo()).Add(it => it.HomeUrl, "/start"));

            // The link goes to HomeUrl instead of "/". With no HomeTitle given, the text is
            // "Domů".
            Assert.Contains("<a class=\"nav-item symbol-home\" href=\"/start\">Domů</a>", nav.Markup);
        }

        [Fact]
        public async Task FrontComponent_PersistsItsDataSavedAsynchronously()
        {
            // Registers bunit's persistent component state services, so the components below can
            // register persist callbacks.
            bunit.AddBunitPersistentComponentState();
            bunit.Render<PersistingComponent>(p => p.Add(it => it.RequestInfo, requestInfo()));
            var store = new StateStore();

            // PersistStateAsync runs the callbacks the component registered, awaits them and hands
            // the result to the store. An "await Task.Delay" inside saveDataInPrerender must
            // therefore still land in the store.
            await bunit.Services.GetRequiredService<Microsoft.AspNetCore.Components.Infrastructure.ComponentStatePersistenceManager>().PersistStateAsync(store, bunit.Renderer);

            // PersistAsJson stores the UTF-8 bytes of the JSON serialization, so the string saved
            // becomes "\"saved\"" with its quotes.
            Assert.Equal("\"saved\"", System.Text.Encoding.UTF8.GetString(store.State["persisting"]));
        }

        /// <summary>
        /// A store that keeps the last persisted dictionary for the assertion. It offers no earlier
        /// state, so nothing is restored on render.
        /// </summary>
        private class StateStore : IPersistentComponentStateStore
        {
            public IReadOnlyDictionary<string, byte[]> State { get; private set; }

            public Task<IDictionary<string, byte[]>> GetPersistedStateAsync() => Task.FromResult<IDictionary<string, byte[]>>(new Dictionary<string, byte[]>());

            public Task PersistStateAsync(IReadOnlyDictionary<string, byte[]> state)
            {
                State = state;
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// A front component whose prerender data is saved after an await.
        /// </summary>
        private class PersistingComponent : FrontComponentBase
        {
            /// <summary>
            /// The key that saveDataInPrerender receives and under which the test expects the saved
            /// value.
            /// </summary>
            protected override string getPrerenderCacheKey() => "persisting";

            protected override async Task saveDataInPrerender(string key)
            {
                await Task.Delay(10);
                // The value is written after an await, which is the case the test checks.
                PrerenderState.PersistAsJson(key, "saved");
            }
        }
    }

    /// <summary>
    /// A host with a Startup class, whose TemplatedAdminPage host templates live in "{root}.Components".
    /// </summary>
    public class Startup
    {
    }
}

namespace Elvavex.Components
{
    /// <summary>
    /// A host template of TemplatedAdminPage (the tests' Startup is in the Elvavex root namespace).
    /// </summary>
    public class HostTemplate : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// TemplatedAdminPage fills this parameter; the template reads only the page's CodeName.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter]
        public Elvavex.Web.Components.Admin.TemplatedAdminPage AdminPage { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.AddContent(0, "host template of " + AdminPage.CodeName);
        }
    }
}
