using System;
using System.Linq.Expressions;

namespace Elvavex.Common
{
    /// <summary>
    /// Something that points at a property of T (a grid column, a sort).
    /// </summary>
    public interface IPropertyAccessor<T>
    {
        Expression<Func<T, object>> Property { get; }
    }
}
