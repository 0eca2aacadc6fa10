using EventAggregator.Blazor;

namespace Elvavex.Web.EventBus
{
    /// <summary>
    /// Event bus of one scope (circuit or request): Subscribe and PublishAsync of the event
    /// aggregator.
    /// </summary>
    public interface IScopedEventBus : IEventAggregator
    {
    }
}
