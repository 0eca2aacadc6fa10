using Elvavex.Environments;
using System.Collections.Generic;

namespace Elvavex.Web
{
    /// <summary>
    /// Options of AddElvavexWeb and AddElvavexIdentity.
    /// </summary>
    public class ElvavexWebOptions
    {
        /// <summary>
        /// The hosting environment; a TestingEnvironment skips identity, file provider and Razor
        /// setup.
        /// </summary>
        public IEnvironment Environment { get; set; }

        /// <summary>
        /// Repository (database) that holds the account tables.
        /// </summary>
        public string AccountRepository { get; set; } = "account";

        public bool AddSession { get; set; } = true;

        /// <summary>
        /// Keeps sessions in the SQL Server table __SessionCache of SqlSessionRepository instead of
        /// memory.
        /// </summary>
        public bool UseSqlSession { get; set; } = false;

        public string SqlSessionRepository { get; set; } = "base";

        /// <summary>
        /// Idle time of a session, in minutes.
        /// </summary>
        public int SessionTimeout { get; set; } = 20;

        /// <summary>
        /// Data protection application name; instances sharing cookies must use the same one.
        /// </summary>
        public string ApplicationName { get; set; } = "Elvavex";

        /// <summary>
        /// Lifetime of the data protection keys, in days (at least 7).
        /// </summary>
        public int StorageTimeout { get; set; } = 90;

        /// <summary>
        /// Repositories whose database context is created at startup.
        /// </summary>
        public IEnumerable<string> PreloadContexts { get; set; }

        public bool ServeUnknownFileTypes { get; set; } = false;

        /// <summary>
        /// Adds the daily log file (and Sentry when configured) to the logger factory.
        /// </summary>
        public bool InitDefaultLogging { get; set; } = true;
    }
}
