/*
 * Logs exceptions through an ILoggerFactory resolved from Environment, and runs actions so that
 * failures are shown in a modal instead of propagating. Every logging entry point ends in
 * logException. When request information is wanted and HttpContextService can provide it, the log
 * call is wrapped in a scope carrying URL, site, page, user name and referrer. If no logger
 * factory is registered, nothing is logged and no error is raised.
 */
using Elvavex.Web.Components;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography.X509Certificates;

namespace Elvavex.Web.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The logger category comes from T. The message defaults to the exception's own message,
        /// and msgFormats fill its placeholders.
        /// </summary>
        public static void LogException<T>(this Exception exception, string message = null, params object[] msgFormats)
        {
            var loggerFactory = Environment.GetService<ILoggerFactory>();
            if (loggerFactory != null)
            {
                var logger = loggerFactory.CreateLogger<T>();
                logException(exception, message, msgFormats, logger);
            }
        }
        /// <summary>
        /// Same as LogException&lt;T&gt;, but it never adds request information, for code that runs
        /// outside a request.
        /// </summary>
        public static void LogExceptionWithoutRequest<T>(this Exception exception, string message = null, params object[] msgFormats)
        {
            var loggerFactory = Environment.GetService<ILoggerFactory>();
            if (loggerFactory != null)
            {
                var logger = loggerFactory.CreateLogger<T>();
                logException(exception, message, msgFormats, logger, false);
            }
        }

        private static void logException(Exception exception, string message, object[] msgFormats, Microsoft.Extensions.Logging.ILogger logger, bool addRequestInfo = true)
        {
            if (addRequestInfo)
            {
                // Any failure while collecting request information is caught, so control still
                // reaches the plain LogError at the end.
                try
                {
                    var service = Environment.GetService<HttpContextService>(null, true);
                    if (service != null)
                    {
                        FrontRequestInfo info = service.GetRequestInfo(null);
                        if (info != null)
                        {
                            using (logger.BeginScope(new Dictionary<string, object>
                            {
                                ["Url"] = info.Url,
                                ["Site"] = info.SiteName,
                                ["Page"] = info.PageName,
                               ["UserName"] = info.UserName,
                                ["Referrer"] = info.Referer
                            }))
                                logger.LogError(exception, string.IsNullOrEmpty(message) ? exception.Message : message, msgFormats);
                            // Returning here keeps the exception from being logged a second time
                            // without the scope.
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }

            // Reached when request information is off, unavailable or failed to load.
            logger.LogError(exception, string.IsNullOrEmpty(message) ? exception.Message : message, msgFormats);
        }

        /// <summary>
        /// Uses a named category instead of a type. A blank category throws ArgumentException
        /// before anything is logged.
        /// </summary>
        public static void LogException(this Exception exception, string category, string message = null, params object[] msgFormats)
        {
            if (string.IsNullOrWhiteSpace(category))
                throw new ArgumentException($"'{nameof(category)}' cannot be null or whitespace", nameof(category));

            var loggerFactory = Environment.GetService<ILoggerFactory>();
            if (loggerFactory != null)
            {
                var logger = loggerFactory.CreateLogger(category);
                logException(exception, message, msgFormats, logger);
            }

        }
        /// <summary>
        /// A failing action never rethrows. The exception goes to ShowExceptionAsync, with
        /// logException passed through unchanged.
        /// </summary>
        public static async Task RunWithTry(this IModalService modalService, Action action, bool logException = true)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                await modalService.ShowExceptionAsync(ex, logException: logException);
            }
        }
        /// <summary>
        /// Awaiting inside the try also catches exceptions that the task raises after its first
        /// await.
        /// </summary>
        public static async Task RunWithTry(this IModalService modalService, Func<Task> action, bool logException = true)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                await modalService.ShowExceptionAsync(ex, logException: logException);
            }
        }
    }
}
