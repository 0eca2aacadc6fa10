/*
 * Holds request parameters and values; the obsolete error flag makes any use fail to compile.
 */
namespace Elvavex.Web.Services
{
    [Obsolete("Use FronReqestInfo", true)]
    public class RequestState
    {
        public Dictionary<string, object> Parameters { get; internal set; } = new();

        public Dictionary<string, object?> Values { get; set; } = new();
    }
}
