namespace Elvavex.Web.Models
{
    /// <summary>
    /// Points in an editable item's lifecycle where handlers are called.
    /// </summary>
    public enum EditableEventType
    {
        BeforeSave,

        AfterSave,
        /// <summary>
        /// Called on instance creation Request(CreateInit,...)
        /// </summary>
        OnCreateDummy
    }
}
