// Stands in for the EventAggregator.Blazor package (not served by any registry): its AddEventAggregator registration.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EventAggregator.Blazor
{
    public static class EventAggregatorServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one aggregator for the application and makes its options resolvable.
        /// </summary>
        public static IServiceCollection AddEventAggregator(this IServiceCollection services)
        {
            services.AddOptions();
            services.TryAddSingleton<IEventAggregator, EventAggregator>();
            return services;
        }
    }
}
