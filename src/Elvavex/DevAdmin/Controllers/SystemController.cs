/*
 * Serves system endpoints at fixed root paths. Refresh and Tasks only return fixed text. Info is
 * limited to the SystemAdmin role and builds a plain-text report of the environment, memory use,
 * loaded modules and cache size.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Elvavex.DevAdmin.Controllers {

    /// <summary>
    /// The action routes start with "/", so they are not combined with this [controller] prefix and
    /// stay at the root.
    /// </summary>
    [Route("[controller]")]
    public class SystemController : Controller {

        [HttpOptions("/system-refresh"), HttpGet("/system-refresh")]
        public IActionResult Refresh() {
            return Content("Ok.");
        }

        [Authorize(Roles = "SystemAdmin")]
        [HttpGet("/system-info")]
        public IActionResult Info() {

            var sb = new StringBuilder();
            // Bytes divided by 1024 squared give mebibytes: 5,242,880 bytes prints as 5.0 Mb.
            var divider = 1024.0 * 1024.0;
            var hostEnv = Environment.GetService<IWebHostEnvironment>(null, false);
            sb.AppendLine($"Environment: {Environment.Current.EnvironmentType} ({hostEnv?.EnvironmentName})");
            // Passing true forces a full collection before the reading, so this call can pause the
            // request.
            sb.AppendLine($"GC memory total: {GC.GetTotalMemory(true) / divider:N1} Mb");
            using var process = Process.GetCurrentProcess();
            sb.AppendLine($"Private memory: {process.PrivateMemorySize64 / divider:N1} Mb");
            sb.AppendLine($"Working set memory: {process.WorkingSet64 / divider:N1} Mb");
            var mems = process.Modules.Cast<ProcessModule>().Sum(it => (long)it.ModuleMemorySize);
            sb.AppendLine($"Modules count: {process.Modules.Count}");
            sb.AppendLine($"Modules total memory: {mems / divider:N1} Mb");
            // The count is shown only when the registered cache is the concrete MemoryCache.
            if(Environment.GetService<IMemoryCache>(null, false) is MemoryCache memCache) {
                sb.AppendLine($"Cache items count: {memCache.Count}");
            }
            sb.AppendLine();
            sb.AppendLine("------------------------------------------------------------");
            // Lists each module, largest memory first, to three decimals.
            foreach (var it in process.Modules.Cast<ProcessModule>().OrderByDescending(it=>it.ModuleMemorySize)) {
                sb.AppendLine($"Module '{it.ModuleName}' memory: {it.ModuleMemorySize / divider:N3} Mb");
            }

            return Content(sb.ToString());
        }

        [HttpGet("/system-tasks"), HttpHead("/system-tasks")]
        public IActionResult Tasks() {
            return Content("Task scheduler started.");
        }
    }
}
