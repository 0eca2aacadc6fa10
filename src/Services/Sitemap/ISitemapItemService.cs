/*
 * Service that adds or changes entries in a sitemap model.
 */
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Sitemap;

public interface ISitemapItemService
{
    void UpdateSitemap(SitemapModel sitemap);
}
