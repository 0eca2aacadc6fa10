/*
 * Stores and manages pages: lists a site's pages or a page's subpages, publishes and unpublishes,
 * creates pages from a dummy, and gives a page's view path.
 */
using System.Collections.Generic;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Models;

namespace Elvavex.Web {
    public interface IPageManager : IPersistableService<Page> {
        IEnumerable<Page> SubPages(Site site, Page item);
        IEnumerable<Page> AllPages(Site site);
        void Publish(Page item);
        void Unpublish(Page item);
        Page CreateNewPage(Page dummy);
        Page CreateSubPages(Page dummy);
        string GetViewPath(Page item);
    }
}
