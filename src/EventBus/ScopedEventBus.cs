/*
 * Exposes the Blazor EventAggregator through the IScopedEventBus interface and passes its options
 * straight to the base class.
 */
using EventAggregator.Blazor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Elvavex.Web.EventBus
{
    public class ScopedEventBus : EventAggregator.Blazor.EventAggregator, IScopedEventBus
    {
        public ScopedEventBus(IOptions<EventAggregatorOptions> options) : base(options)
        {
        }
    }
}
