/*
 * Collects sitemap entries for a site, each a URL with an optional last-modified time.
 */
using Elvavex.Sites;
using System;
using System.Collections.Generic;

namespace Elvavex.Web.Models
{
    public class SitemapModel
    {
        public Site Site { get; set; }
        public List<SitemapItemModel> SitemapItems { get; set; } = new List<SitemapItemModel>();
        public void AddSitemapItem(SitemapItemModel sitemapItem)
        {
            SitemapItems.Add(sitemapItem);
        }
    }
    public class SitemapItemModel
    {
        public string Url { get; set; }
        public bool IsAbsolueUrl { get => Url.StartsWith("http"); }
        public DateTime? LastModified { get; set; }
    }
}
