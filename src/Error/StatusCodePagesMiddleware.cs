/*
 * Replaces error responses that have no body with the output of the configured
 * StatusCodePagesOptions.HandleAsync. Each request gets a fresh StatusCodePagesFeature on the
 * context, so downstream code can switch the handling off. handleResponse runs from an OnStarting
 * callback and again after the rest of the pipeline returns. The feature's Handled flag ensures
 * the handler runs at most once per request.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Elvavex.Web.Error
{
    public class StatusCodePagesMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly StatusCodePagesOptions _options;
        private const string Errors_Handled = "Errors_Handled";

        public StatusCodePagesMiddleware(RequestDelegate next, IOptions<StatusCodePagesOptions> options)
        {
            _next = next;
            _options = options.Value;

            // Checking this in the constructor means every request can rely on a handler being
            // present.
            if (_options.HandleAsync == null)
            {
                throw new ArgumentException("Missing options.HandleAsync implementation.");
            }
        }

        public async Task Invoke(HttpContext context)
        {
            var statusCodeFeature = new StatusCodePagesFeature();

            try
            {
                context.Features.Set<IStatusCodePagesFeature>(statusCodeFeature);

                // Covers responses whose headers are sent while the pipeline is still running; the
                // callback runs before they go out.
                context.Response.OnStarting(async () =>
                {
                    await handleResponse(context, statusCodeFeature);
                });
                await _next(context);

                // Covers responses that were never started during the pipeline, such as a bare
                // status code with no body.
                await handleResponse(context, statusCodeFeature);
            }
            catch (InvalidOperationException ex)
            {
                ex.ToString();
                // An InvalidOperationException is suppressed only after the handler has run for
                // this request; otherwise it propagates to the caller.
                if (!statusCodeFeature.Handled)
                    throw;


            }
        }

        private async Task handleResponse(HttpContext context, StatusCodePagesFeature statusCodeFeature)
        {
            try
            {
                // Example: a 404 with no body and no content type qualifies. A 404 carrying a JSON
                // content type or a Content-Length does not, and neither does a status outside
                // 400–599.
                if (statusCodeFeature.Enabled &&
                    // Check if this was already handled, typically by another app instance
                    !statusCodeFeature.Handled &&
                    // Check if a response body already exists and has content
                    (!context.Response.HasStarted &&
                    context.Response.StatusCode >= 400 &&
                    context.Response.StatusCode < 600 &&
                    !context.Response.ContentLength.HasValue &&
                    string.IsNullOrEmpty(context.Response.ContentType)))
                {
                    // Set before the handler runs, so the other call path skips the work instead
                    // of writing a second response.
                    statusCodeFeature.Handled = true;
                    statusCodeFeature.Path = context.Request.Path;
                    // Passing _next lets the handler run the rest of the pipeline again, as
                    // re-executing handlers do.
                    var statusCodeContext = new StatusCodeContext(context, _options, _next);
                    await _options.HandleAsync(statusCodeContext);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                throw;
            }
        }
    }

    /// <summary>
    /// Enabled defaults to true, so handling is on unless downstream code turns it off for the
    /// request. Path records the request path at the moment of handling.
    /// </summary>
    public class StatusCodePagesFeature : IStatusCodePagesFeature
    {
        public string Path { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Handled { get; set; } = false;
    }

}
