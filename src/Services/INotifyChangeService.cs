/*
 * Holds a value and calls an async change handler, set by the caller, through SetValueAsync.
 */
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public interface INotifyChangeService<T>
    {
        T Value { get; }
        Func<T, Task> OnChangeAsync { get; set; }
        Task SetValueAsync(T value);
    }
}
