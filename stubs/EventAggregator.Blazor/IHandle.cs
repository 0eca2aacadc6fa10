// Stands in for the EventAggregator.Blazor package (not served by any registry): its IHandle<TMessage> interface.
using System.Threading.Tasks;

namespace EventAggregator.Blazor
{
    /// <summary>
    /// Implemented by a subscriber for each message type it handles.
    /// </summary>
    public interface IHandle<TMessage>
    {
        Task HandleAsync(TMessage message);
    }
}
