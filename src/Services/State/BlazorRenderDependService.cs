/*
 * Keeps a shared list of (service, key) pairs that are told after each render, with one
 * single-slot semaphore guarding the list. Register and Remove change the list while holding the
 * lock, blocking the calling thread. AfterRenderAsync holds the same lock while it awaits every
 * registered service in turn.
 */
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Elvavex.Web.Services.State
{
    public class BlazorRenderDependService
    {
        /// <summary>
        /// Register allows duplicate pairs, so one service can appear several times under different
        /// keys or under the same key.
        /// </summary>
        List<Tuple<IBlazorRenderDepend, string>> services = new();

        SemaphoreSlim locker = new SemaphoreSlim(1, 1);
        public BlazorRenderDependService()
        {
            services.ToString();
        }

        public void Register(IBlazorRenderDepend service, string key = null)
        {
            locker.Wait();
            services.Add(new Tuple<IBlazorRenderDepend, string>(service, key));
            locker.Release();
        }

        public void Remove(IBlazorRenderDepend service, string key = null)
        {
            locker.Wait();
            // A pair matches only when both the reference and the key are equal, so a null key
            // matches only a pair registered without a key. When duplicates exist, one call
            // removes only the first match.
            var item = services.FirstOrDefault(x => x.Item1 == service && x.Item2 == key);
            if (item != null)
                services.Remove(item);
            locker.Release();
        }

        public async Task AfterRenderAsync(bool firstRender)
        {
            // The lock is held for every notification, so a Register or Remove called from inside
            // AfterRenderAsync waits on it; it is released also when a notification throws.
            await locker.WaitAsync();
            try
            {
                // Services are notified one after another in registration order, each with the key
                // it was registered under.
                foreach (var service in services)
                {
                    await service.Item1.AfterRenderAsync(firstRender, service.Item2);
                }
            }
            finally
            {
                locker.Release();
            }
        }
    }
}
