namespace Elvavex.Helpers
{
    public static class WebHelper
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// GETs url and returns the response body; a failure status throws.
        /// </summary>
        public static string RecieveUrl(string url)
        {
            return client.GetStringAsync(url).AsyncResult();
        }
    }
}
