namespace Elvavex.Microdata
{
    /// <summary>
    /// The site name and URL, given on the root page.
    /// </summary>
    public class WebSiteJsonLd : JsonLdBase
    {
        protected override string Type => "WebSite";
    }
}
