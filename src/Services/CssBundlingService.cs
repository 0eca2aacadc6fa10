/*
 * Rewrites relative url() and @import references in a stylesheet so they point from the site root,
 * then minifies the result with NUglify and emits a stylesheet link tag for a bundle URL. The two
 * overrides plug into BundlingService under the "css" type; a minification error is logged, the
 * rewritten CSS is dumped to errors.css and the exception is rethrown.
 */
using Elvavex.Extenders;
using Elvavex.Web.Helpers;
using Microsoft.Extensions.FileProviders;
using NUglify;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elvavex.Web.Services
{
    public class CssBundlingService : BundlingService
    {
        public CssBundlingService(IFileProvider fileProvider) : base("css", fileProvider)
        {
            
        }

        protected override string uglify(string data, string relativeUrl)
        {
            //remove last path from url
            var i = relativeUrl.LastIndexOf("/");
            // Only the folder part of the stylesheet's URL is kept, so "/Content/css/site.css"
            // becomes "/Content/css"; a URL with no slash is left whole.
            if (i >= 0)
                relativeUrl = relativeUrl.Substring(0, i);
            // Relative references are resolved against that folder and lowercased, so
            // url(img/A.png) becomes "/content/css/img/a.png"; absolute and root-relative URLs are
            // returned unchanged.
            MatchEvaluator topathsEvaluator = m => {
                var url = m.Value;
                var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri || url.StartsWith("/"))
                {
                }
                else
                {
                    url = relativeUrl + "/" + url;
                    url = url.Replace("//", "/").ToLower();
                }
                return url;
            };

            // The lookbehind captures an optional quote and the lookahead requires the same quote
            // before the closing parenthesis, so only the address itself reaches the evaluator;
            // @import needs a quote and a trailing semicolon.
            data = Regex.Replace(data, @"(?<=url\(\s*([""']?))(?<url>[^'""]+?)(?=\1\s*\))", topathsEvaluator, RegexOptions.IgnoreCase);  //url()
            data = Regex.Replace(data, @"(?<=@import\s*([""']))(?<url>[^'""]+?)(?=\1\s*;)", topathsEvaluator, RegexOptions.IgnoreCase);   //@import

            var result = NUglify.Uglify.Css(data);
            if (result.HasErrors)
            {
                var ex = new Exception("Error bundling CSS '" + relativeUrl + "': " + string.Join(",", result.Errors.Select(it => it.ToString())));
                ex.LogException<CssBundlingService>();
                File.WriteAllText(Environment.Current.MapVirtualPath("/errors.css"), data);
                throw ex;
            }
            return result.Code;
        }

        protected override string getLink(string url)
        {
            return $"<link rel=\"stylesheet\" href=\"{url}\" />";
        }
    }
}
