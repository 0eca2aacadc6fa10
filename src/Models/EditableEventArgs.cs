namespace Elvavex.Web.Models
{
    /// <summary>
    /// Save, Delete and Create each have an After counterpart.
    /// </summary>
    public enum EditableEventType
    {
        Save,
        Delete,
        Create,
        AfterSave,
        AfterDelete,
        AfterCreate
    }

    public class EditableEventArgs
    {
        public EditableEventType EventType { get; set; }
        public EditableContext Context { get; set; }

        /// <summary>
        /// Starts false and is set by an event handler. This class does not act on it.
        /// </summary>
        public bool Cancel { get; set; } = false;

       
    }
}
