/*
 * Lists what a grid does on reload: refresh data, change state, or nothing.
 */
namespace Elvavex.Web.Components {
    public enum GridReloadAction {
        RefreshData = 0,
        StateChange = 1,
        None = 2,
    }
}
