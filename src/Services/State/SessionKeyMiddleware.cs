/*
 * Middleware that, when options.AddSession is set, asks DistributedSessionCreator to check the
 * session for each request before the rest of the pipeline runs. After the downstream pipeline
 * finishes, it writes a debug line with the request URL and the resolved page when DebugHelper is
 * enabled.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.State
{
    public class SessionKeyMiddleware
    {
        private readonly RequestDelegate _next;
        ElvavexWebOptions options;
        public SessionKeyMiddleware(RequestDelegate next, ElvavexWebOptions options)
        {
            _next = next;
            this.options = options;
        }

        public async Task Invoke(HttpContext httpContext, DistributedSessionCreator creator)
        {

            // Runs before _next so components further down the pipeline see the session.
            if (options.AddSession)
                await creator.CheckSessionAsync(httpContext);
            await _next(httpContext);

            // Logged after _next, once the page for the request can be resolved.
            if (DebugHelper.IsEnabled)
            {
                var pg = httpContext.GetPage();

                DebugHelper.Debug(this, $"SessionKeyMiddleware request: {httpContext?.Request?.GetDisplayUrl() ?? "unknown"} Page: {pg?.FullName}");
            }
        }

    }
}
