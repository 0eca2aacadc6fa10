/*
 * Holds the site name and base URL used for a sitemap.
 */
namespace Elvavex.Web.Models
{
    public class SitemapOptions
    {
        public string SiteName { get; set; }
        public string BaseUrl { get; set; }
    }
}
