using System.Globalization;
using System.Text.RegularExpressions;

namespace Elvavex.Helpers
{
    /// <summary>
    /// Dictionary helpers: reading with a fallback and conversion, add-or-replace, and filling
    /// route templates.
    /// </summary>
    public static class CollectionHelpers
    {
        private static readonly Regex placeholder = new Regex(@"\{(?<parameter>[^{}]+)\}", RegexOptions.Compiled);

        /// <summary>
        /// Fills the "{name}" placeholders of a route template from values (keys compared without
        /// case). Route syntax is understood: "{*path}", "{id?}", "{id:int}", "{page=1}"; a missing
        /// value gives the "=default" text or nothing.
        /// </summary>
        public static string Format(IDictionary<string, object> values, string template)
        {
            if (template == null) return null;
            return placeholder.Replace(template, m =>
            {
                var parameter = m.Groups["parameter"].Value.TrimStart('*');
                string defaultValue = null;
                var eq = parameter.IndexOf('=');
                if (eq >= 0)
                {
                    defaultValue = parameter.Substring(eq + 1).TrimEnd('?');
                    parameter = parameter.Substring(0, eq);
                }
                var name = parameter.Split(':', '?')[0].Trim();

                var value = values?.FirstOrDefault(it => string.Equals(it.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                return value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue ?? "";
            });
        }

        /// <summary>
        /// The value under key, or defaultValue when there is none.
        /// </summary>
        public static TValue GetValue<TValue>(this IDictionary<string, TValue> dictionary, string key, TValue defaultValue = default)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// The value under key converted to T (strings are parsed, JSON elements deserialized), or
        /// defaultValue when it is missing or null.
        /// </summary>
        public static T GetValue<T>(this IDictionary<string, object> dictionary, string key, T defaultValue = default)
        {
            if (!dictionary.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            return value.ChangeType<T>();
        }

        /// <summary>
        /// The value under key converted to type, or null when it is missing or null.
        /// </summary>
        /// <remarks>
        /// A separate overload rather than a default for defaultValue: with a default,
        /// GetValue(key, type) would bind to GetValue&lt;Type&gt; above.
        /// </remarks>
        public static object GetValue(this IDictionary<string, object> dictionary, string key, Type type)
        {
            return GetValue(dictionary, key, type, null);
        }

        /// <summary>
        /// The value under key converted to type, or defaultValue when it is missing or null.
        /// </summary>
        public static object GetValue(this IDictionary<string, object> dictionary, string key, Type type, object defaultValue)
        {
            if (!dictionary.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            return ReflectionHelper.ChangeType(value, type);
        }

        /// <summary>
        /// Adds or replaces the value under key.
        /// </summary>
        public static void SetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Adds or replaces the value under key, converted to type.
        /// </summary>
        public static void SetValue(this IDictionary<string, object> dictionary, string key, Type type, object value)
        {
            dictionary[key] = value == null ? null : ReflectionHelper.ChangeType(value, type);
        }
    }
}
