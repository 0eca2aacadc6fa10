/*
 * Checks that a navigation change raised in one DI scope reaches only the components of that
 * scope. Each scope stands for one circuit: a separate BunitContext falls back to the scope's
 * provider, so its scoped services, NavigationService among them, are the ones of that scope. A
 * DevNavigation is rendered in each context, an entry is added through scope A's service, and the
 * markup of both components is compared.
 */
using Bunit;
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The scoped event bus: a navigation change in one scope (circuit) reaches the DevNavigation of
    /// that scope only.
    /// </summary>
    [Collection("host")]
    public class EventBusTests
    {
        private readonly ExampleHost host;

        public EventBusTests(ExampleHost host)
        {
            this.host = host;
            // Creating a client builds the host, so host.Services is ready to create scopes.
            host.CreateClient();
        }

        [Fact]
        public async Task AddNavigation_UpdatesTheDevNavigationOfItsOwnScopeOnly()
        {
            using var scopeA = host.Services.CreateScope();
            using var scopeB = host.Services.CreateScope();
            // The contexts are disposed before their scopes, in reverse order of the using
            // declarations.
            using var circuitA = circuit(scopeA);
            using var circuitB = circuit(scopeB);
            var navA = circuitA.Render<DevNavigation>(p => p.Add(it => it.HomeTitle, "Home"));
            var navB = circuitB.Render<DevNavigation>(p => p.Add(it => it.HomeTitle, "Home"));

            // Runs on A's dispatcher, because the change re-renders A's component.
            await navA.InvokeAsync(() => scopeA.ServiceProvider.GetRequiredService<NavigationService>().AddNavigation("about", "About us", "/about"));

            Assert.Contains("<a class=\"nav-item symbol-page\" href=\"/about\">About us</a>", navA.Markup);
            // B's component, built over the other scope, does not see the entry.
            Assert.DoesNotContain("About us", navB.Markup);
        }

        private static BunitContext circuit(IServiceScope scope)
        {
            var context = new BunitContext();
            // Services not registered in the bunit context are resolved from this scope, so the
            // scope's scoped instances are shared with the components.
            context.Services.AddFallbackServiceProvider(scope.ServiceProvider);
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            // DevNavigation reads the request info of its scope, so each scope gets site "base"
            // and page "home" before any component renders.
            scope.ServiceProvider.GetRequiredService<FrontRequestInfoService>().ForceState(new FrontRequestInfo { SiteName = "base", PageName = "home" });
            return context;
        }
    }
}
