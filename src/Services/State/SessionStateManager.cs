/*
 * Stores one T per key in SessionStateService, under "SSM_" plus the type's short name, a dot and
 * the key. The last state read or written is cached on the instance with its composed key, so
 * repeated reads of one key skip the session. Writes notify OnStateChanged handlers one after
 * another.
 */
using Elvavex.Helpers;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.State
{
    public class SessionStateManager<T> : IStateManager_old<T>
       where T : class, new()
    {
        private const string KEY_PREFIX = "SSM";
        SessionStateService session;

        string stateKey;
        public bool StateLoaded
        {
            get => session.IsAvaible();
        }


        public SessionStateManager(SessionStateService session)
        {

            this.session = session;
            // Uses the type's short Name, so two types with the same name in different namespaces
            // share entries.
            stateKey = KEY_PREFIX + "_" + typeof(T).Name;
        }

        private T scopedState;
        private string scopedKey;


        public async Task SetStateAsync(T state, string key = null)
        {
            // A null key gives "SSM_Cart." for T named Cart, the same entry as an empty key.
            var k = stateKey + "." + key;
            await session.SetValueAsync<T>(k, state);
            scopedState = state;
            scopedKey = k;
            if (OnStateChanged != null)
            {
                // Handlers are awaited one at a time in subscription order and get the caller's
                // key, not the composed one. A throwing handler stops the rest.
                foreach (Func<T, string, Task> handler in OnStateChanged?.GetInvocationList())
                    await handler(state, key);
            }
        }

        public event Func<T, string, Task> OnStateChanged;

        public Task<T> GetStateAsync(string key = null)
        {
            var k = stateKey + "." + key;
            // The resolved state is cached on this instance for its key; another key is read
            // anew. Resolution falls back from the session value to GetInitialState.
            scopedState = (scopedKey == k ? scopedState : null) ?? session.GetValue<T>(k, null) ?? GetInitialState(key);
            scopedKey = k;

            return Task.FromResult(scopedState);
        }




        /// <summary>
        /// Fallback when the session has no value; GetStateAsync does not write it back to the
        /// session.
        /// </summary>
        public virtual T GetInitialState(string key = null) => new T();
    }
}
