/*
 * Covers state that lasts across requests and into the circuit. A site view stores a query value
 * through SessionStateService. The next request reads it back, and so does a bUnit-rendered
 * ExampleApp, both finding it through the key in the memory-session cookie. The other tests cover:
 * components sharing ColorState, keyed state through SessionStateManager, DefaultStateManager's
 * cookies, prerender session values and per-key lock, and BlazorRenderDependService cleaning up
 * after a failing callback. bUnit contexts fall back to a host scope. DefaultStateManager is built
 * by hand so the test controls whether the response has already started.
 */
using Bunit;
using Elvavex.Example.Components;
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.EventBus;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Elvavex.Web.Services.State;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Moq;
using Xunit;
using Page = Elvavex.Web.Models.Page;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Session and per-user state across requests and into the circuit.
    /// </summary>
    [Collection("host")]
    public class SessionStateTests
    {
        private readonly ExampleHost host;

        public SessionStateTests(ExampleHost host)
        {
            this.host = host;
            // Creating a client starts the host's server before any test resolves its services.
            host.CreateClient();
        }

        [Fact]
        public async Task SessionValue_SetInOneRequest_IsReadInTheNextRequestAndInTheCircuit()
        {
            // A site view that sets the value from the query and shows it.
            var dir = Directory.CreateDirectory(Path.Combine(host.CmsData, "Sites/base/Views/SessionValue")).FullName;
            // view.json holds the UUID that the page item gives as ViewName. Next to it sits the
            // Razor file, which sets color only when a set query key is present and always prints
            // it.
            File.WriteAllText(Path.Combine(dir, "view.json"), "{ \"UUID\": \"SessionValue\" }");
            File.WriteAllText(Path.Combine(dir, "SessionValue.cshtml"),
                "@inject Elvavex.Web.Services.State.SessionStateService Session\n" +
                "@{ if (Context.Request.Query.ContainsKey(\"set\")) await Session.SetValueAsync(\"color\", (string)Context.Request.Query[\"set\"]); }\n" +
                "<p id=\"color\">@(Session.GetValue<string>(\"color\"))</p>");
            using (var s = host.Services.CreateScope())
            {
                var page = new Page(new Site("base"), null, null) { PageTitle = "Session value", PageType = PageType.Dynamic };
                // A Dynamic page with a single TemplateView item showing that view. The test then
                // fetches it at /session-value.
                page.DynamicItems.Add(new DynamicPageItem { UUID = "color1", Order = 1, TypeName = "TemplateView", Parameters = { ["ViewName"] = "SessionValue" } });
                s.ServiceProvider.GetRequiredService<IPageManager>().CreateNewPage(page);
            }
            // A new client, so the cookie from the first response is the one sent with the second
            // request.
            var client = host.CreateClient();

            // This request both sets and prints the value, so blue already appears in its own
            // response.
            var first = await client.GetAsync("/session-value?set=blue");
            // Exactly one Set-Cookie header must carry the memory-session cookie name.
            var key = Assert.Single(first.Headers.GetValues("Set-Cookie"), it => it.StartsWith(SessionHelpers.MEMORY_SESSION_COOKIE + "="));
            // A key of 128 random bits, so that one session's key is not guessed.
            Assert.Matches("^" + SessionHelpers.MEMORY_SESSION_COOKIE + "=[0-9a-f]{32};", key);
            Assert.Contains("<p id=\"color\">blue</p>", await first.Content.ReadAsStringAsync());
            // There is no set query here, so blue can only come from the session found through the
            // cookie.
            Assert.Contains("<p id=\"color\">blue</p>", await client.GetStringAsync("/session-value"));

            // The circuit: its own scope, where the app component opens the session of the cookie's key.
            using var circuit = host.Services.CreateScope();
            using var bunit = new BunitContext();
            bunit.Services.AddFallbackServiceProvider(circuit.ServiceProvider);
            bunit.JSInterop.Mode = JSRuntimeMode.Loose;
            // The session key is the cookie value, cut at the first semicolon and then at the
            // equals sign. For example, name=abc;path=/ gives abc.
            bunit.Render<ExampleApp>(p => p.Add(it => it.SessionKey, key.Split(';')[0].Split('=')[1]));
            // Reads from the circuit scope's SessionStateService, which the rendered app has
            // opened on that session.
            Assert.Equal("blue", circuit.ServiceProvider.GetRequiredService<SessionStateService>().GetValue<string>("color"));
        }

        [Fact]
        public void StateComponent_ShowsAStateSetByAnotherComponent()
        {
            using var scope = host.Services.CreateScope();
            using var bunit = new BunitContext();
            bunit.Services.AddFallbackServiceProvider(scope.ServiceProvider);
            // The view and the picker share one scope, so a picker click changes the state the
            // view shows.
            var view = bunit.Render<ColorView>();
            var picker = bunit.Render<ColorPicker>();
            // Parameters set again subscribe it once: one change reaches it once.
            var counting = bunit.Render<CountingStateComponent>();
            counting.Render();
            counting.Render();

            picker.Find("button.color-green").Click();

            Assert.Equal("green", view.Find(".color-view").TextContent);
            // Changes counts StateHasChanged calls, so one click after three renders must give
            // exactly 1.
            Assert.Equal(1, counting.Instance.Changes);
        }

        [Fact]
        public async Task StateComponent_AStateSetBeforeStorage_StaysInItsSession()
        {
            // Picked before session storage is on, so kept in the memory cache: the next scope of that session
            // (the circuit after prerender) sees it, another session does not.
            var first = Guid.NewGuid().ToString("N");
            // Each colorOf call gets a new scope. This first call clicks green under the first
            // key.
            Assert.Equal("green", await colorOf(first, "button.color-green"));
            // A new key has no stored state, so the view shows none, the default color.
            Assert.Equal("none", await colorOf(Guid.NewGuid().ToString("N")));
            // Same key and a new scope with no click, so green must come from state kept for that
            // session.
            Assert.Equal("green", await colorOf(first));
        }

        [Fact]
        public async Task SessionStateManager_ReadsTheStateOfEachKey()
        {
            using var scope = host.Services.CreateScope();
            // The scope gets a session with a fresh key before SessionStateService is resolved
            // from it.
            await scope.ServiceProvider.GetRequiredService<DistributedSessionCreator>().SetSessionAsync(Guid.NewGuid().ToString("N"));
            var session = scope.ServiceProvider.GetRequiredService<SessionStateService>();
            // One manager writes under key b and a second manager over the same session reads it.
            // This shows the state lives in the session, not in the manager, and the unset key a
            // gives the default none.
            await new SessionStateManager<ColorState>(session).SetStateAsync(new ColorState { Color = "blue" }, "b");

            var manager = new SessionStateManager<ColorState>(session);
            Assert.Equal("none", (await manager.GetStateAsync("a")).Color);
            Assert.Equal("blue", (await manager.GetStateAsync("b")).Color);
        }

        [Fact]
        public async Task BlazorRenderDepend_AfterAFailingAfterRender_StillRemoves()
        {
            var service = new BlazorRenderDependService();
            var failing = new Mock<IBlazorRenderDepend>();
            // The mock throws only for the arguments true and null, so the test relies on the
            // service passing null as the second argument.
            failing.Setup(it => it.AfterRenderAsync(true, null)).ThrowsAsync(new InvalidOperationException());
            service.Register(failing.Object);

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.AfterRenderAsync(true));

            // Remove runs on another thread with a five-second limit. If a lock stayed held after
            // the failed call, the test fails instead of hanging.
            Assert.True(Task.Run(() => service.Remove(failing.Object)).Wait(5000));
        }

        private async Task<string> colorOf(string sessionKey, string click = null)
        {
            using var scope = host.Services.CreateScope();
            // HttpContextAccessor keeps its context in a static AsyncLocal, so even a new instance
            // sets the context for this async flow. The item carries the session key under the
            // cookie name.
            new HttpContextAccessor().HttpContext = new DefaultHttpContext { Items = { [SessionHelpers.MEMORY_SESSION_COOKIE] = sessionKey } };
            await scope.ServiceProvider.GetRequiredService<DistributedSessionCreator>().SetSessionAsync(sessionKey);
            using var bunit = new BunitContext();
            bunit.Services.AddFallbackServiceProvider(scope.ServiceProvider);
            // Clicks only when a button selector is given, then renders a new view to read the
            // color.
            if (click != null)
                bunit.Render<ColorPicker>().Find(click).Click();
            return bunit.Render<ColorView>().Find(".color-view").TextContent;
        }

        [Fact]
        public async Task DefaultStateManager_SetsCookiesOnThePrerenderResponse_AndInTheCircuitThroughWebTools()
        {
            using var scope = host.Services.CreateScope();
            using var bunit = new BunitContext();
            bunit.JSInterop.Mode = JSRuntimeMode.Loose;
            var prerender = new DefaultHttpContext();
            var circuit = new DefaultHttpContext();
            // StartedResponse makes the circuit context report a response that has already been
            // sent, as in a live circuit.
            circuit.Features.Set<IHttpResponseFeature>(new StartedResponse());

            // The prerender response has not started, so the cookie goes into the Set-Cookie
            // header. The circuit's has started, so the cookie goes through
            // webTools.Cookies.setCookie with name and value as its first two arguments.
            await stateManager(scope, prerender, bunit).SetCookieAsync("theme", "dark");
            await stateManager(scope, circuit, bunit).SetCookieAsync("theme", "light");

            Assert.StartsWith("theme=dark;", prerender.Response.Headers.SetCookie.ToString());
            var call = Assert.Single(bunit.JSInterop.Invocations, it => it.Identifier == "webTools.Cookies.setCookie");
            Assert.Equal(new object[] { "theme", "light" }, call.Arguments.Take(2));
        }

        [Fact]
        public async Task DefaultStateManager_ASessionValueSetInPrerender_IsReadAfterTheFirstRender()
        {
            using var scope = host.Services.CreateScope();
            using var bunit = new BunitContext();
            bunit.JSInterop.Mode = JSRuntimeMode.Loose;
            var context = new DefaultHttpContext();
            var manager = stateManager(scope, context, bunit);

            await manager.SetSessionAsync("color", "blue");
            // The value was set while the response had not started. Marking it started before
            // AfterRenderAsync(true) makes the manager move the value into protected local
            // storage, seen as exactly one localStorage.setItem call.
            context.Features.Set<IHttpResponseFeature>(new StartedResponse());
            await manager.AfterRenderAsync(true);

            var stored = Assert.Single(bunit.JSInterop.Invocations, it => it.Identifier == "localStorage.setItem").Arguments;
            // The stored key and protected text are fed back as the result of getItem, so reading
            // color unprotects it back to blue.
            bunit.JSInterop.Setup<string>("localStorage.getItem", stored[0]).SetResult((string)stored[1]);
            Assert.Equal("blue", await manager.GetSessionAsync<string>("color", null));
        }

        [Fact]
        public async Task DefaultStateManager_LetsOneCallerAtATimeHoldAKey()
        {
            using var scope = host.Services.CreateScope();
            using var bunit = new BunitContext();
            var manager = stateManager(scope, new DefaultHttpContext(), bunit);

            await manager.LockKeyAsync("k", default);
            var set = manager.SetSessionAsync("k", "v");
            // While k is held, the set waits. A lock with a timeout of 10 throws TimeoutException,
            // and a lock without a timeout keeps waiting.
            await Assert.ThrowsAsync<TimeoutException>(() => manager.LockKeyAsync("k", default, 10));
            var next = manager.LockKeyAsync("k", default);
            Assert.False(set.IsCompleted || next.IsCompleted);

            // Each unlock hands the key on to one waiter: the set, then the next lock.
            manager.UnlockKey("k");
            await set;
            await next.WaitAsync(TimeSpan.FromSeconds(5));
            // next now holds k, so this lock waits until the unlock that follows.
            var last = manager.LockKeyAsync("k", default);
            Assert.False(last.IsCompleted);
            manager.UnlockKey("k");
            await last.WaitAsync(TimeSpan.FromSeconds(5));
            // Releases the key held by last, so nothing stays locked after the test.
            manager.UnlockKey("k");
        }

        private static DefaultStateManager stateManager(IServiceScope scope, HttpContext context, BunitContext bunit)
        {
            var sp = scope.ServiceProvider;
            var accessor = new Mock<IHttpContextAccessor>();
            accessor.Setup(it => it.HttpContext).Returns(context);
            // Only the HttpContext is mocked. Storage and script calls go through bUnit's JS
            // runtime, so tests can inspect invocations and supply results, and everything else
            // comes from the host scope.
            return new DefaultStateManager(sp.GetRequiredService<IMemoryCache>(), accessor.Object, sp.GetRequiredService<AuthenticationStateProvider>(),
                new ProtectedLocalStorage(bunit.JSInterop.JSRuntime, sp.GetRequiredService<IDataProtectionProvider>()), sp.GetRequiredService<IScopedEventBus>(),
                new JavascriptService(bunit.JSInterop.JSRuntime, NullLogger<JavascriptService>.Instance), sp.GetRequiredService<FrontRequestInfoService>());
        }

        private class CountingStateComponent : Elvavex.Web.Components.StateComponent<ColorState>
        {
            public int Changes { get; private set; }

            protected override Task StateHasChanged(ColorState arg, string key)
            {
                // Counted before the base handling runs, so every notification is counted even if
                // the base call fails.
                Changes++;
                return base.StateHasChanged(arg, key);
            }
        }

        private class StartedResponse : HttpResponseFeature
        {
            /// <summary>
            /// Always true, so any check of HasStarted treats the response as already sent.
            /// </summary>
            public override bool HasStarted => true;
        }
    }
}
