/*
 * Named action on an editable item, with an optional confirmation text and an async handler.
 */
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Models
{
    public interface IEditableAction
    {
        public string Title { get; set; }
        public string Confirm { get; set; }
        public Func<EditableActionEventArgs, Task> Action { get; set; }
    }
}
