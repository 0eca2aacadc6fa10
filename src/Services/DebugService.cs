/*
 * Collects timestamped debug messages in one buffer while IsEnabled is set, and raises
 * DebugHelper.LogChange after each message is appended. Log, Clear and GetLog lock the same
 * StringBuilder, so calls from several threads do not interleave.
 */
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Resources;
using Elvavex.Services;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public class DebugService : IDebugService
    {
        public bool IsEnabled { get; set; }

        private StringBuilder logBuilder = new();
        /// <summary>
        /// While IsEnabled is false the message is dropped and no change is raised. The timestamp
        /// is local time to the millisecond, e.g. 14:03:07.125.
        /// </summary>
        public void Log(object sender, string msg)
        {
            if (IsEnabled)
            {
                lock (logBuilder)
                {
                    logBuilder.AppendLine($"{DateTime.Now:HH:mm:ss.fff} {msg}");
                }
                DebugHelper.LogChange(sender, new EventArgs());
            }
        }
        public void Clear()
        {
            lock (logBuilder)
            {
                logBuilder.Clear();
            }
        }

        public string GetLog()
        {
            lock (logBuilder)
                return logBuilder.ToString();
        }


        Task<object> IDebugService.RenderScripts(object html) => Task.FromResult<object>(null);

        public IDisposable Step(string message)
        {
            return null;
        }
    }
}
