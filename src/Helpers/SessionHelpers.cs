/*
 * Keeps a per-browser session key in a cookie and stores JSON-serialized values in ISession.
 * GetOrCreateSessionCookie looks for the key first in the request cookie and then in
 * HttpContext.Items. It generates a new key only when both are empty. GetValue and SetValue
 * round-trip values through System.Text.Json.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace Elvavex.Web.Helpers
{

    public static class SessionHelpers
    {
        public const string MEMORY_SESSION_COOKIE = "MEMORY_SESSION_COOKIE";
        internal static string GetOrCreateSessionCookie(this HttpContext context, out bool isNewSessionKey)
        {
            isNewSessionKey = false;
            string sessionKey = context.Request.Cookies[MEMORY_SESSION_COOKIE];
            // A key created earlier in this request is reused, so the response sets one cookie.
            if (string.IsNullOrEmpty(sessionKey))
                sessionKey = context.Items[MEMORY_SESSION_COOKIE] as string;
            if (string.IsNullOrEmpty(sessionKey))
            {
                isNewSessionKey = true;
                // 16 random bytes become a 32-character lowercase hex key. The cookie expires
                // SessionTimeout minutes from now.
                sessionKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower(); //id session
                context.Response.Cookies.Append(MEMORY_SESSION_COOKIE, sessionKey, new CookieOptions() { Expires = DateTimeOffset.Now.AddMinutes(CoreWebHelper.options.SessionTimeout) });
            }

            // Stored in Items even when it came from the cookie, so later calls in the same
            // request return the same key.
            context.Items[MEMORY_SESSION_COOKIE] = sessionKey;
            return sessionKey;
        }

        /// <summary>
        /// A null session, missing or empty text, or JSON that fails to deserialize all return
        /// nullValue. Deserialization failures are also logged under the Session category.
        /// </summary>
        public static T GetValue<T>(this ISession session, string key, T nullValue = default(T))
        {
            if (session == null)
                return nullValue;
            string text = session.GetString(key);
            if (string.IsNullOrEmpty(text))
                return nullValue;

            try
            {
                return JsonSerializer.Deserialize<T>(text);
            }
            catch (Exception ex)
            {
                ex.LogException("Session");
                return nullValue;
            }

        }

        public static  void SetValue<T>(this ISession session, string key, T value)
        {
            // A null value is ignored instead of clearing the key, so any value already stored
            // stays in place.
            if (session == null || value == null)
                return;
            string text = JsonSerializer.Serialize<T>(value);
            session.SetString(key, text);
        }
    }

}
