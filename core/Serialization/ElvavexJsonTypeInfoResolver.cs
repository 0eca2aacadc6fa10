using System.Text.Json.Serialization.Metadata;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Serialization
{
    /// <summary>
    /// The JSON type info resolver shared by all JSON options of the application.
    /// </summary>
    public class ElvavexJsonTypeInfoResolver : DefaultJsonTypeInfoResolver
    {
        /// <summary>
        /// The resolver registered as a singleton in services, registered now if it is not yet.
        /// </summary>
        public static IJsonTypeInfoResolver GetOrCreate(IServiceCollection services)
        {
            var registered = services.FirstOrDefault(it => it.ServiceType == typeof(ElvavexJsonTypeInfoResolver) && !it.IsKeyedService && it.ImplementationInstance != null);
            if (registered != null)
                return (ElvavexJsonTypeInfoResolver)registered.ImplementationInstance;

            var resolver = new ElvavexJsonTypeInfoResolver();
            services.AddSingleton(resolver);
            return resolver;
        }
    }
}
