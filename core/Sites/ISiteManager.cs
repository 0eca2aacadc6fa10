using System.Collections.Generic;

namespace Elvavex.Sites
{
    /// <summary>
    /// Lists the site tree.
    /// </summary>
    public interface ISiteManager
    {
        /// <summary>
        /// Every site, each parent before its children.
        /// </summary>
        IEnumerable<Site> AllSites();

        /// <summary>
        /// The direct children of a site.
        /// </summary>
        IEnumerable<Site> ChildSites(Site parent);
    }
}
