/*
 * Lists message severities from Info to Error, in rising order of value.
 */
namespace Elvavex.Web {
    public enum MessageLevel {
        Info = 0,
        Success = 1,
        Warning = 2,
        Error = 3,
    }
}
