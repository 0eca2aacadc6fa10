using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Older generic state store keyed by an optional string.
    /// </summary>
    public interface IStateManager_old<T>
    {
        bool StateLoaded { get; }

        /// <summary>
        /// Can be called once at first request, when no data are avaliable.
        /// </summary>
        /// <returns></returns>
        T GetInitialState(string key = null);

        /// <summary>
        /// State from external store (local storage etc.).
        /// </summary>
        /// <returns></returns>
        Task<T> GetStateAsync(string key = null);


        Task SetStateAsync(T state, string key = null);


        /// <summary>
        /// Raised with the new state and its key.
        /// </summary>
        event Func<T, string, Task> OnStateChanged;
    }
}
