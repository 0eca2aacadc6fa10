using Elvavex.Sites;
using Elvavex.Web.Models;
using System.Collections.Generic;

namespace Elvavex.Web.Components.Models
{
    /// <summary>
    /// Model of DevLanguageSelector: the current site and page and the URL of this page in each
    /// language site.
    /// </summary>
    public class LanguageSelectorModel
    {
        public Site CurrentSite { get; set; }

        public Page CurrentPage { get; set; }

        public Dictionary<Site, string> Languages { get; set; }
    }
}
