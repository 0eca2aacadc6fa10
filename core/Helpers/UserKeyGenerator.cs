using System.Text.RegularExpressions;

namespace Elvavex.Helpers
{
    public static class UserKeyGenerator
    {
        private static readonly Regex notKeyChars = new Regex("[^a-z0-9]+", RegexOptions.Compiled);

        /// <summary>
        /// A URL-safe key from a title: lower case, diacritics removed, every run of other
        /// characters than letters and digits replaced by '-', no '-' at the ends.
        /// "Naše Služby & ceny" gives "nase-sluzby-ceny".
        /// </summary>
        public static string CheckUserKey(string title)
        {
            var key = StringHelper.RemoveDiacritics(title ?? "").ToLowerInvariant();
            return notKeyChars.Replace(key, "-").Trim('-');
        }
    }
}
