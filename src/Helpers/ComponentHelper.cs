/*
 * Blazor and caching helpers. They read component parameters by name with a fallback, copy a
 * parameter into a property named by an expression, emit a ValidationMessage into a render tree,
 * and get-or-create values in IMemoryCache. SetParam chains Get with ReflectionHelper: it resolves
 * the property name from the expression and then assigns the value found.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Caching.Memory;

namespace Elvavex.Web.Helpers
{
    public static class ComponentHelper
    {
        public static MarkupString HtmlRaw(this ComponentBase component, string content)
        {
            // The content is not encoded, so it is rendered as markup exactly as given.
            return new MarkupString(content);
        }

        public static T Get<T>(this ParameterView parameters, string name, T nullValue = default(T))
        {
            // A parameter that is missing, or that TryGetValue cannot return as T, yields
            // nullValue.
            return parameters.TryGetValue<T>(name, out T result) ? result : nullValue;
        }

        /// <summary>
        /// The property is always written: when no parameter has the resolved name, it receives
        /// nullValue.
        /// </summary>
        public static void SetParam<T, V>(this ParameterView parameters, T target, System.Linq.Expressions.Expression<Func<T, V>> property, V nullValue = default(V))
        {
            string name = ReflectionHelper.GetPropertyName(property);
            V val = parameters.Get(name, nullValue);
            ReflectionHelper.SetPropertyValue(property, target, val);
        }

        /// <summary>
        /// Adds a ValidationMessage for the field given by forExpression (sequence opens the
        /// component, sequence2 sets For).
        /// </summary>
        public static void CreateValidationMessage<T>(this RenderTreeBuilder builder, int sequence, int sequence2, System.Linq.Expressions.Expression<Func<T>> forExpression)
        {
            builder.OpenComponent<ValidationMessage<T>>(sequence);
            builder.AddComponentParameter(sequence2, nameof(ValidationMessage<T>.For), forExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// forceRefresh always rebuilds and overwrites the entry. On a cache hit the stored object
        /// is cast to T, so a value stored under the same key with another type throws.
        /// </summary>
        public static T GetValueOrCreate<T>(this IMemoryCache cache, object key, Func<MemoryCacheEntryOptions, T> create, bool forceRefresh = false)
        {
            if (forceRefresh)
                return _requery(cache, key, create);

            if (cache.TryGetValue(key, out object cacheValue))
                return (T)cacheValue;
            else
                return _requery(cache, key, create);
        }

        /// <summary>
        /// create receives fresh entry options and may set expiry on them before they are stored
        /// together with the value.
        /// </summary>
        private static T _requery<T>(IMemoryCache cache, object key, Func<MemoryCacheEntryOptions, T> create)
        {
            var cacheEntryOptions = new MemoryCacheEntryOptions();
            T value = create(cacheEntryOptions);
            cache.Set(key, value, cacheEntryOptions);
            return value;
        }
    }
}
