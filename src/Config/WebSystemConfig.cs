using Elvavex.Config;

namespace Elvavex.Web.Config
{
    /// <summary>
    /// The system configuration of the web layer.
    /// </summary>
    public class WebSystemConfig : SystemConfig
    {
        /// <summary>
        /// Sentry DSN for the server log and the browser client; empty = no Sentry.
        /// </summary>
        public string SentryDsn { get; set; }
    }
}
