using System.Text.RegularExpressions;

namespace Elvavex.Helpers
{
    public static class CoreHelper
    {
        /// <summary>
        /// Matches the start of a path up to and including "Cms_Data/" (or "Cms_Data\"), so that
        /// replacing it with "" leaves a data-relative path such as "sites/…".
        /// </summary>
        public static readonly Regex TrimPathStart = new Regex(@"^.*?Cms_Data[\\/]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
