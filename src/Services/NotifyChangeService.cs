/*
 * Holds one value and, each time it is set, awaits the optional OnChangeAsync callback with the
 * new value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Elvavex.Web.Services
{
    public class NotifyChangeService<T> : INotifyChangeService<T>
    {
        private T _value = default;
        public T Value => _value;

        public Func<T, Task> OnChangeAsync { get; set; }

        public async Task SetValueAsync(T value)
        {
            // Stored first, so the callback already sees it through Value.
            _value = value;
            if (OnChangeAsync != null) await OnChangeAsync(value);
        }
    }

}
