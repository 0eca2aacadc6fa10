using System.Collections.Generic;

namespace Elvavex.Web.Models
{
    /// <summary>
    /// Meta data a page sets for its head; non-empty values replace the automatic SEO values and
    /// Customs are added as meta tags.
    /// </summary>
    public class HtmlMeta
    {
        public string HtmlTitle { get; set; }
        public string Author { get; set; }
        public string Canonical { get; set; }
        public string Description { get; set; }
        public string Keywords { get; set; }
        public IDictionary<string, string> Customs { get; set; }
    }
}
