// Stands in for the BlazorJavascriptIsolationExtensions package (not served by any registry): its AddJavascriptReferences registration.
using Microsoft.Extensions.DependencyInjection;

namespace BlazorJavascriptIsolationExtensions
{
    public static class JavascriptReferencesServiceCollectionExtensions
    {
        /// <summary>
        /// Nothing in the code injects the isolation services (IAssemblyNameResolver,
        /// IPathFormatterResolver, IJSObjectReference&lt;T&gt;), so there is nothing to register.
        /// </summary>
        public static IServiceCollection AddJavascriptReferences(this IServiceCollection services)
        {
            return services;
        }
    }
}
