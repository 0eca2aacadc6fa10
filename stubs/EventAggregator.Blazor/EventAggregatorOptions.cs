// Stands in for the EventAggregator.Blazor package (not served by any registry): its options class.
namespace EventAggregator.Blazor
{
    /// <summary>
    /// Options of the event aggregator.
    /// </summary>
    public class EventAggregatorOptions
    {
    }
}
