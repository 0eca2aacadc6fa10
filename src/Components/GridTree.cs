/*
 * Lists a grid's tree modes: none, expandable, or fully shown.
 */
namespace Elvavex.Web.Components {
    public enum GridTree {
        None = 0,
        Expand = 1,
        Full = 2,
    }
}
