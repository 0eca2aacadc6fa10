// Namespaces that the web layer only names in using lines. Each gets one empty class so that the
// namespace exists; nothing in them is used.

namespace Elvavex.AspNetCore.Routing
{
    /// <summary>
    /// The class is internal and static, so it adds no public type and cannot be instantiated. A
    /// using directive fails to compile unless its namespace declares at least one type, and this
    /// class is all that this namespace needs.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Authentication.NoAuth
{
    /// <summary>
    /// Each of the following namespaces holds an identical marker for the same reason. The classes
    /// share a name without clashing because each sits in its own namespace.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.ComponentModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Contents.Attributes
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Contents.Inbuild
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Contents.Serializators
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Edit
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Extenders
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Forms
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Fronts
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Generic
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.HTML
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.IO
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.IoC
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Linq
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Middlewares
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Models
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Navigation
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Resources
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Services.Files
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Services.Media
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.Caching
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.Config
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.Database
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.Exceptions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.IO
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.Services
{
    internal static class NamespaceMarker
    {
    }
}

namespace Elvavex.Sites.Services.AccessControl
{
    internal static class NamespaceMarker
    {
    }
}
