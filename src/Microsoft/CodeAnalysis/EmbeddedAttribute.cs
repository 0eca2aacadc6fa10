/*
 * Declares an internal, sealed, partial attribute class with an empty parameterless constructor.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed partial class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
