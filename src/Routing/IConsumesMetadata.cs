/*
 * Exposes a read-only list of content type strings.
 */
using System.Collections.Generic;

namespace Elvavex.Web.Routing
{
    internal interface IConsumesMetadata
    {
        IReadOnlyList<string> ContentTypes { get; }
    }
}
