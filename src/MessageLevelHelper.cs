/*
 * Converts between the application's MessageLevel and LogLevel in both directions. Warning and
 * Error map to each other, and every other value maps to the informational level, so a round trip
 * from Debug or Critical comes back as Information.
 */
using Microsoft.Extensions.Logging;

namespace Elvavex.Web
{
    public static class MessageLevelHelper
    {
        public static LogLevel ToLoggingLevel(this MessageLevel level)
        {
            switch (level)
            {
                case MessageLevel.Warning: return LogLevel.Warning;
                case MessageLevel.Error: return LogLevel.Error;
                default: return LogLevel.Information;
            }
        }

        public static MessageLevel ToMessageLevel(this LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Warning: return MessageLevel.Warning;
                case LogLevel.Error: return MessageLevel.Error;
                default: return MessageLevel.Info;
            }
        }
    }
}
