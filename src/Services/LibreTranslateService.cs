/*
 * Translates text through the LibreTranslate HTTP API by posting form fields and reading a JSON
 * reply. The endpoint and key come from static fields through virtual getters, so a subclass can
 * supply its own.
 */
using Elvavex.Sites;
using Elvavex.Helpers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Elvavex.Web.Services
{
    public class LibreTranslateService : ITranslateService
    {
        public static string LibreTranslateUrl = "https://libretranslate.example/translate";
        public static string ApiKey = "YOUR_API_KEY";
        protected virtual string getServiceUrl()
        {
            return LibreTranslateUrl;
        }
        protected virtual string getApiKey()
        {
            return ApiKey;
        }
        public async Task<string> TranslateAsync(string content, string fromLanguage, string toLanguage, bool html)
        {
            // The format field tells the service whether to keep HTML markup or treat the content
            // as plain text.
            var data = new Dictionary<string, string>() {
                    {"q",content },
                    {"source",fromLanguage },
                    {"target",toLanguage },
                    {"api_key",getApiKey() },
                    { "format",html ? "html" : "text" }
                };
            // POST request with data in form-urlencoded format 
            using (HttpClient client = new HttpClient())
            using (HttpContent formContent = new FormUrlEncodedContent(data))
            using (HttpResponseMessage r = await client.PostAsync(getServiceUrl(), formContent))
            {
                // A non-success status throws HttpRequestException before the body is read.
                r.EnsureSuccessStatusCode();
                var response = await r.Content.ReadFromJsonAsync<LibreTranslateResponse>();
                // A reply with a successful status can still carry an error field; its text
                // becomes the exception message.
                if(!String.IsNullOrEmpty(response.error))
                    throw new Exception(response.error);
                return response.translatedText;
            }
        }
    }
    public class LibreTranslateRequest
    {
        public string q { get; set; }
        public string source { get; set; }
        public string target { get; set; }
        public string format { get; set; }
        public int alternatives { get; set; }
        public string api_key { get; set; }
    }
    public class DetectedLanguage
    {
        public int confidence { get; set; }
        public string language { get; set; }
    }

    /// <summary>
    /// Property names match the JSON fields of the reply, so deserialisation needs no mapping
    /// attributes.
    /// </summary>
    public class LibreTranslateResponse
    {
        public List<string> alternatives { get; set; }
        public DetectedLanguage detectedLanguage { get; set; }
        public string translatedText { get; set; }
        public string error { get; set; }
    }
}
