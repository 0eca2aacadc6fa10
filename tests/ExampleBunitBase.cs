using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// A bunit context beside the started example host: what the context does not register itself it
    /// resolves from a scope of the host's services.
    /// </summary>
    public abstract class ExampleBunitBase : IDisposable
    {
        protected readonly ExampleHost host;
        protected readonly IServiceScope scope;
        protected readonly BunitContext bunit = new BunitContext();

        protected ExampleBunitBase(ExampleHost host)
        {
            this.host = host;
            host.CreateClient();
            scope = host.Services.CreateScope();
            bunit.Services.AddFallbackServiceProvider(scope.ServiceProvider);
        }

        public void Dispose()
        {
            bunit.Dispose();
            scope.Dispose();
        }
    }
}
