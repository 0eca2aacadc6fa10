/*
 * Builds a site's sitemap in three steps: create an empty model, let each injected
 * ISitemapItemService add items in enumeration order, then turn relative item URLs into absolute
 * ones. The base URL comes from a SitemapOptions entry for the site in the static options list, or
 * else from FrontHtmlService, lowercased.
 */
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Sitemap;

namespace Elvavex.Web.Services;

public class SitemapService
{
	/// <summary>
	/// Holds objects of any type, but only SitemapOptions entries are read when resolving base
	/// URLs.
	/// </summary>
	public static List<object> SitemapOptions { get; set; } = new List<object>();


	protected readonly IEnumerable<ISitemapItemService> _sitemapItemServices;
	private FrontHtmlService frontHtmlService;

	public SitemapService(
		IEnumerable<ISitemapItemService> sitemapItemServices,
		FrontHtmlService frontHtmlService)
	{
		_sitemapItemServices = sitemapItemServices;
		this.frontHtmlService = frontHtmlService;
	}

	public virtual SitemapModel GetSitemap(Site site)
	{
		var sitemap = createModel(site);
		updateSitemap(sitemap);

		updateAbsoluteUrls(sitemap);
		return sitemap;
	}

	protected virtual SitemapModel createModel(Site site)
	{
		return new SitemapModel() { Site = site };
	}

	protected virtual void updateSitemap(SitemapModel sitemap)
	{
		foreach (var sitemapService in _sitemapItemServices)
		{
			sitemapService.UpdateSitemap(sitemap);
		}
	}

	protected virtual void updateAbsoluteUrls(SitemapModel sitemap)
	{
		// A model without a site keeps its URLs unchanged.
		if (sitemap?.Site == null)
			return;
		var config = SitemapOptions.Where(x => x is SitemapOptions _).Cast<SitemapOptions>()
				.FirstOrDefault(it => it.SiteName == sitemap.Site?.FullName);

		if (config == null)
		{
			config = new SitemapOptions()
			{
				SiteName = sitemap.Site.FullName,
				BaseUrl = frontHtmlService.GetSiteBaseUrl(sitemap.Site).ToLower(),
			};
		}
		
		foreach (var item in sitemap.SitemapItems.Where(it => !it.IsAbsolueUrl).ToList())
		{
			// Slashes and '~' are trimmed where the two parts meet: a BaseUrl of "base/" and an
			// item Url of "~/news" become "base/news".
			item.Url = config.BaseUrl.TrimEnd('/', '\\') + "/" + item.Url.TrimStart('/', '~', '\\');

		}
	}
}
