namespace Elvavex.Web.Models
{
    /// <summary>
    /// Points in an editable item's lifecycle where handlers are called.
    /// Save, Delete and Create each have an After counterpart.
    /// </summary>
    public enum EditableEventType
    {
        BeforeSave,

        AfterSave,
        /// <summary>
        /// Called on instance creation Request(CreateInit,...)
        /// </summary>
        OnCreateDummy,
        Save,
        Delete,
        Create,
        AfterDelete,
        AfterCreate
    }
}
