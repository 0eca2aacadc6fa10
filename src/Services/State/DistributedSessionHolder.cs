/*
 * Holds one DistributedSession in a settable property for sharing.
 */
using Microsoft.AspNetCore.Session;

namespace Elvavex.Web.Services.State
{
    public class DistributedSessionHolder
    {
        public DistributedSession Session { get; set; }
    }
}
