using System.Security.Cryptography;

namespace Elvavex.Helpers
{
    /// <summary>
    /// Short random keys.
    /// </summary>
    public class UUIDGenerator
    {
        private const string base32Chars = "abcdefghijklmnopqrstuvwxyz234567";

        /// <summary>
        /// length random base32 characters (a-z, 2-7), 5 bits each.
        /// </summary>
        public string GetBase32UniqueId(int length)
        {
            return RandomNumberGenerator.GetString(base32Chars, length);
        }
    }
}
