using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marker attribute declared locally so the code analysis namespace resolves without an
    /// external reference.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute { }
}
