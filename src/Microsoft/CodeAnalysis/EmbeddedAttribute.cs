using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Marker attribute limited to this assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
