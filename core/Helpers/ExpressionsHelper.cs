/*
 * Builds a typed lambda that reads one property of T and returns it as object.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Elvavex.Helpers
{
    public static class ExpressionsHelper
    {
        /// <summary>
        /// it => (object)it.Property for the given property of T.
        /// </summary>
        public static Expression<Func<T, object>> GetPropertyExpression<T>(PropertyInfo property)
        {
            var parameter = Expression.Parameter(typeof(T), "it");
            Expression body = Expression.Property(parameter, property);
            // Convert boxes value types, so an int Age gives it => (object)it.Age. Reference types
            // such as string are returned as they are. A property that is not on T makes
            // Expression.Property throw.
            if (body.Type.IsValueType)
                body = Expression.Convert(body, typeof(object));
            return Expression.Lambda<Func<T, object>>(body, parameter);
        }
    }
}
