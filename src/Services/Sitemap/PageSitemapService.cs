/*
 * Adds the pages of the sitemap's site to the sitemap. Each static, published page whose URL has
 * no route placeholder is added with its last modification time converted from UTC to local time.
 */
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Sitemap;

public class PageSitemapService : ISitemapItemService
{
    private IPageManager pageManager;

    public PageSitemapService(IPageManager pageManager)
    {
        this.pageManager = pageManager;
    }

    public void UpdateSitemap(SitemapModel sitemap)
    {
        // Only published static pages go in; dynamic URLs have no single address.
        pageManager.AllPages(sitemap.Site).ToList().ForEach(p =>
        {
            if (p.PageUrlType == PageUrlType.Static && p.IsPublished)
            {
                var url = p.GetPageUrl(sitemap.Site);
                // Doubled braces are masked first, so only single braces count as placeholders;
                // /a/{id} is skipped, while /a/{{x}} becomes /a/_x}} and is kept.
                if (!url.Replace("{{", "_").Contains("{"))
                {
                    sitemap.AddSitemapItem(new SitemapItemModel()
                    {
                        Url = url,
                        LastModified = p.UtcLastModificationDate.ToLocalTime()
                    });
                }
            }
        });
    }
}
