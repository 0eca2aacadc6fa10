/*
 * Passed to IEditable.OnEvent with the event kind and the editing context. Cancel starts false and
 * can be set to true by the handler.
 */
namespace Elvavex.Web.Models
{
    public class EditableEventArgs
    {
        public EditableEventType EventType { get; set; }
        public EditableContext Context { get; set; }

        public bool Cancel { get; set; } = false;

       
    }
}
