using Microsoft.Extensions.Logging;

namespace Elvavex.Helpers
{
    /// <summary>
    /// Exception logging for code that has no logger at hand.
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Logs the exception as an error under category T, with message (a log message template
        /// filled from args) or else the exception's message. Without a registered ILoggerFactory
        /// it is written to stderr.
        /// </summary>
        public static void LogException<T>(this Exception ex, string message = null, params object[] args)
        {
            if (string.IsNullOrEmpty(message))
                message = ex.Message;

            var loggerFactory = Environment.GetService<ILoggerFactory>(null, false);
            if (loggerFactory != null)
                loggerFactory.CreateLogger<T>().LogError(ex, message, args);
            else
                Console.Error.WriteLine($"{typeof(T).FullName}: {message}{System.Environment.NewLine}{ex}");
        }

        /// <summary>
        /// The exception with its type, message and stack trace, inner exceptions included.
        /// </summary>
        public static string GetFullStackTrace(this Exception ex)
        {
            return ex.ToString();
        }
    }
}
