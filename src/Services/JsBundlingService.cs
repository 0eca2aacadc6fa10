/*
 * Minifies JavaScript with NUglify and emits a script tag for a bundle URL, as the "js" variant of
 * BundlingService. NUglify errors are logged and rethrown with the bundle's relative URL in the
 * message, so a broken script fails the bundle instead of producing partial output.
 */
using Elvavex.Web.Helpers;
using Microsoft.Extensions.FileProviders;
using NUglify.JavaScript;
using System;
using System.Linq;

namespace Elvavex.Web.Services
{
    public class JsBundlingService : BundlingService
    {
        public JsBundlingService(IFileProvider fileProvider) : base("js", fileProvider)
        {
           
        }

        /// <summary>
        /// Public and static, so a change here affects the minification done by every instance;
        /// TermSemicolons makes NUglify end statements with semicolons.
        /// </summary>
        public static CodeSettings CodeSettings = new CodeSettings() { TermSemicolons = true };

        protected override string uglify(string data, string relativeUrl)
        {

            var result = NUglify.Uglify.Js(data, CodeSettings);
            if (result.HasErrors)
            {
                var ex = new Exception("Error bundling JS '" + relativeUrl + "': " + string.Join(",", result.Errors.Select(it => it.ToString())));
                ex.LogException<JsBundlingService>();
                throw ex;
            }
            return result.Code;
        }

        protected override string getLink(string url)
        {
            return "<script src=\"" + url + "\"></script>";
        }
    }
}
