/*
 * Lists the actions a grid column can offer: edit or delete.
 */
namespace Elvavex.Web.Components {
    public enum ColumnActionType {
        Edit = 0,
        Delete = 1,
    }
}
