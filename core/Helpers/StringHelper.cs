using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;

namespace Elvavex.Helpers
{
    /// <summary>
    /// String formatting and cleaning, mostly as extension methods.
    /// </summary>
    public static class StringHelper
    {
        private static readonly Regex notClassChars = new Regex("[^A-Za-z0-9_-]+", RegexOptions.Compiled);
        private static readonly Regex htmlTags = new Regex("<[^>]*>", RegexOptions.Compiled);
        private static readonly Regex whiteSpace = new Regex(@"\s+", RegexOptions.Compiled);
        private static readonly Regex namedPlaceholder = new Regex(@"\{(?<path>[A-Za-z_][\w.]*)(:(?<format>[^}]*))?\}", RegexOptions.Compiled);

        /// <summary>
        /// A CSS-class-like key: diacritics removed, every run of other characters than letters,
        /// digits, '_' and '-' replaced by separator, separators trimmed from the ends.
        /// "Úvodní stránka!" gives "Uvodni_stranka".
        /// </summary>
        public static string FormatAsClassname(this string s, string separator = "_")
        {
            if (s == null) return null;
            return notClassChars.Replace(RemoveDiacritics(s), separator).Trim(separator.ToCharArray());
        }

        /// <summary>
        /// string.Format with args. A single model argument (not a string or other simple value)
        /// fills named "{Name}" placeholders from its properties (or dictionary keys) instead, as
        /// CollectionHelpers.Format does. Without args the format is returned unchanged.
        /// </summary>
        public static string FormatWith(this string format, params object[] args)
        {
            if (format == null || args == null || args.Length == 0) return format;

            if (args.Length == 1 && args[0] != null && !(args[0] is string) && !(args[0] is IFormattable) && !args[0].GetType().IsPrimitive)
            {
                var values = args[0] as IDictionary<string, object> ?? ReflectionHelper.GetProperties(args[0], true, false);
                return CollectionHelpers.Format(values, format);
            }
            return string.Format(format, args);
        }

        /// <summary>
        /// s, or defaultValue when s is null or empty (or only white space with trim).
        /// </summary>
        public static string IsNullOrEmpty(this string s, string defaultValue, bool trim = false)
        {
            return IsNullOrEmpty(s, trim) ? defaultValue : s;
        }

        public static bool IsNullOrEmpty(string s, bool trim)
        {
            return trim ? string.IsNullOrWhiteSpace(s) : string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// The text without HTML tags, white space collapsed to single spaces. Entities are kept.
        /// </summary>
        public static string RemoveHtml(string html)
        {
            if (html == null) return null;
            return whiteSpace.Replace(htmlTags.Replace(html, " "), " ").Trim();
        }

        /// <summary>
        /// Fills "{Property}" or "{Property.Sub:format}" placeholders of template from item.
        /// </summary>
        public static string FormatExpression(object item, string template)
        {
            if (template == null) return null;
            return namedPlaceholder.Replace(template, m =>
            {
                var value = ReflectionHelper.GetPropertyValue<object>(item, m.Groups["path"].Value);
                var format = m.Groups["format"].Success ? m.Groups["format"].Value : null;
                return value is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : value?.ToString();
            });
        }

        /// <summary>
        /// The result of the lambda called with item, as text.
        /// </summary>
        public static string FormatExpression(object item, LambdaExpression template)
        {
            return template.Compile().DynamicInvoke(item)?.ToString();
        }

        /// <summary>
        /// s cut to at most max characters.
        /// </summary>
        public static string LimitLength(this string s, int max)
        {
            return s != null && s.Length > max ? s.Substring(0, max) : s;
        }

        /// <summary>
        /// The items joined by separator; with skipEmpty, null and empty items are left out.
        /// </summary>
        public static string Join(this IEnumerable<string> items, string separator, bool skipEmpty = false)
        {
            return string.Join(separator, skipEmpty ? items.Where(it => !string.IsNullOrEmpty(it)) : items);
        }

        /// <summary>
        /// The UTF-8 bytes of s as a readable stream.
        /// </summary>
        public static Stream GetStream(this string s)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(s ?? ""));
        }

        internal static string RemoveDiacritics(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (var c in s.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
