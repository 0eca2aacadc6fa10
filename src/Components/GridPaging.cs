/*
 * Lists a grid's paging modes: none, load-more, or numbered pages.
 */
namespace Elvavex.Web.Components {
    public enum GridPaging {
        None = 0,
        LoadMore = 1,
        Paging = 2,
    }
}
