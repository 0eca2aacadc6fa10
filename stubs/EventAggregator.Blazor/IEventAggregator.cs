// Stands in for the EventAggregator.Blazor package (not served by any registry): its IEventAggregator interface.
using System.Threading.Tasks;

namespace EventAggregator.Blazor
{
    /// <summary>
    /// Publish/subscribe hub: subscribers get every published message they have an IHandle&lt;T&gt; for.
    /// </summary>
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        Task PublishAsync(object message);
    }
}
