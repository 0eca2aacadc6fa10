// Stands in for the EventAggregator.Blazor package (not served by any registry): its EventAggregator class.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;

namespace EventAggregator.Blazor
{
    /// <summary>
    /// Keeps its subscribers and hands each published message to those that implement
    /// IHandle&lt;T&gt; for the message's runtime type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<object> subscribers = new List<object>();

        /// <summary>
        /// The options carry no settings the callers use.
        /// </summary>
        public EventAggregator(IOptions<EventAggregatorOptions> options)
        {
        }

        public virtual void Subscribe(object subscriber)
        {
            lock (subscribers)
            {
                if (!subscribers.Contains(subscriber))
                    subscribers.Add(subscriber);
            }
        }

        public virtual async Task PublishAsync(object message)
        {
            var handlerType = typeof(IHandle<>).MakeGenericType(message.GetType());
            var handle = handlerType.GetMethod(nameof(IHandle<object>.HandleAsync));

            // A copy, so a handler may subscribe while the message is being delivered.
            object[] targets;
            lock (subscribers)
            {
                targets = subscribers.Where(handlerType.IsInstanceOfType).ToArray();
            }

            foreach (var target in targets)
                await (Task)handle.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new[] { message }, null);
        }
    }
}
