/*
 * Reads and rewrites URL query parameters for requests, Blazor navigation and plain URL strings,
 * and matches paths against route patterns. ChangeUrl and ChangeQuery both end in
 * changeUriBuilder, which merges new values into the existing query. The GetParam overloads
 * convert the values they find with ChangeType. They differ in how they treat missing keys,
 * repeated keys and conversion errors.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Patterns;
using Microsoft.AspNetCore.Routing.Template;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;

namespace Elvavex.Web.Helpers
{
    public static class UrlHelper
    {
        /// <summary>
        /// Route values take precedence over query values of the same name. A repeated query key
        /// can only be returned as string[], List&lt;string&gt;, IList&lt;string&gt; or
        /// IEnumerable&lt;string&gt;. For any other type, the thrown exception is caught and
        /// emptyValue is returned, as for any conversion failure.
        /// </summary>
        public static T GetParam<T>(this HttpRequest httpRequest, string name, T emptyValue = default)
        {
            try
            {
                if (httpRequest == null) return emptyValue;
                if (httpRequest.RouteValues.ContainsKey(name))
                    return httpRequest.RouteValues[name].ChangeType<T>();
                if (httpRequest.Query.ContainsKey(name))
                {
                    StringValues values = httpRequest.Query[name];
                    if (values.Count > 1)
                    {
                        if (typeof(T) == typeof(string[]))
                            return (T)(object)values.ToArray();
                        else if (typeof(T) == typeof(List<string>) || typeof(T) == typeof(IList<string>) || typeof(T) == typeof(IEnumerable<string>))
                            return (T)(object)values.ToList();
                        else throw new Exception($"Cannot convert 'StringValues' to '{typeof(T).Name}'.");
                    }
                    else
                        return values.ToString().ChangeType<T>();
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return emptyValue;
        }

        /// <summary>
        /// A missing key returns default(T). Exceptions are not caught here, and a repeated key
        /// throws NotImplementedException unless T implements IEnumerable&lt;string&gt;.
        /// </summary>
        public static T GetParam<T>(this NavigationManager manager, string name)
        {
            var uri = new Uri(manager.Uri);
            var get_params = QueryHelpers.ParseQuery(uri.Query);

            StringValues values = get_params.GetValueOrDefault(name);
            if (values.Count == 1) // single value
                return values.First().ChangeType<T>();
            else if (values.Count == 0)
                return default(T);
            else if (typeof(IEnumerable<string>).IsAssignableFrom(typeof(T)))
                return (T)(typeof(T) == typeof(string[]) ? values.ToArray() : typeof(T) == typeof(List<string>) ? values.ToList() : (object)values);

            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the first value of a repeated key is used. For example, ?id=3&amp;id=4 with T as
        /// int returns 3.
        /// </summary>
        public static T? GetParam<T>(string url, string name, T emptyValue)
        {
            if (string.IsNullOrEmpty(url)) return emptyValue;

            UriBuilder builder = new UriBuilder(url);
            var queryParams = QueryHelpers.ParseNullableQuery(builder.Query) ?? new Dictionary<string, StringValues>();

            if (!queryParams.ContainsKey(name))
                return emptyValue;

            StringValues values = queryParams[name];

            return values.FirstOrDefault().ChangeType<T>();
        }

        /// <summary>
        /// The object's properties become query values through ReflectionHelper.GetProperties. For
        /// example, new { loginError = 1 } adds or replaces loginError=1.
        /// </summary>
        public static string ChangeUrl(string baseUrl, string path, object query)
        {
            Dictionary<string, object> queryValues = query != null ? (Dictionary<string, object>)ReflectionHelper.GetProperties(query, true, false) : new Dictionary<string, object>();
            return ChangeUrl(baseUrl, path, queryValues);
        }

        public static Uri ChangeQuery(this Uri uri, Dictionary<string, object> queryValues)
        {
            UriBuilder build = new UriBuilder(uri);
            return new Uri(changeUriBuilder(build, queryValues));
        }
        public static string ChangeUrl(string baseUrl, string path, Dictionary<string, object> queryValues)
        {
            UriBuilder builder = new UriBuilder(baseUrl);
            // Setting Port to -1 leaves the port out of the rebuilt URL for http on 80 and https
            // on 443.
            if ((builder.Scheme.ToLower() == "http" && builder.Port == 80) ||
                (builder.Scheme.ToLower() == "https" && builder.Port == 443))
                builder.Port = -1;

            // A null or empty path keeps the base URL's own path.
            if (!string.IsNullOrEmpty(path))
                builder.Path = path;

            return changeUriBuilder(builder, queryValues);
        }

        private static string changeUriBuilder(UriBuilder builder, Dictionary<string, object> queryValues)
        {
            // Existing query values stay unless the loop below overwrites or removes them.
            var queryParams = QueryHelpers.ParseNullableQuery(builder.Query) ?? new Dictionary<string, StringValues>();
            foreach (var value in queryValues)
            {
                // A null value removes the key. This is how callers strip a parameter from a URL.
                if (value.Value == null)
                {
                    queryParams.Remove(value.Key);
                    continue;
                }
                // Strings count as single values even though they are enumerable. For example, key
                // id with new[] {1, 2} produces id=1&id=2.
                StringValues values = new StringValues(value.Value is IEnumerable en && value.Value is not string ? en.Cast<object>().Select(it => it.ToString()).ToArray() : new string[] { value.Value.ToString() });
                queryParams.SetValue(value.Key, values);
            }

            // The old query is cleared first, so AddQueryString appends the merged set once and
            // does not add it to the original query.
            builder.Query = "";
            var query = builder.ToString();
            string url = QueryHelpers.AddQueryString(query, queryParams);
            return url;
        }

        /// <summary>
        /// The matcher uses the pattern's defaults. On a match, the captured and default values are
        /// written into values.
        /// </summary>
        public static bool Match(this RoutePattern pattern, string path, RouteValueDictionary values)
        {
            RouteTemplate template = new RouteTemplate(pattern);
            TemplateMatcher matcher = new TemplateMatcher(template, new global::Microsoft.AspNetCore.Routing.RouteValueDictionary(pattern.Defaults));
            return matcher.TryMatch(path, values);
        }

        public static string GetHash(this NavigationManager manager)
        {
            var uri = new Uri(manager.Uri);
            // Returns the fragment without its leading #, or an empty string when the URL has
            // none.
            return (uri.Fragment ?? "").TrimStart('#');
        }

    }
}
