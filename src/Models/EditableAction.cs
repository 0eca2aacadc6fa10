/*
 * Describes custom actions offered in the admin editor. Each action has a title, an optional
 * confirmation text and an async handler. EditableActionEventArgs passes the target, the modal
 * window and its result to that handler. The link variant adds a URL and a link target string.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Models
{
    public class EditableActionEventArgs
    {
        public IModalWindow ModalWindow { get; set; }

        public ModalButtonType ModalResult { get; set; }

        /// <summary>
        /// Muze zmenit default nastaveni modalniho okna
        /// </summary>
        public ModalOptions ModalOptions { get; set; }


        /// <summary>
        /// Cíl pro akci
        /// </summary>
        public object Target { get; set; }
    }

    public class EditableAction : IEditableAction
    {
        public string Title { get; set; }
        public string Confirm { get; set; }
        public Func<EditableActionEventArgs, Task> Action { get; set; }      
    }

    /// <summary>
    /// Target here is a link target string, defaulting to empty. It is unrelated to the object
    /// Target of EditableActionEventArgs.
    /// </summary>
    public class EditableLinkAction : EditableAction
    {       
        public string Url { get; set; }
        public string Target { get; set; } = string.Empty;
    }
}
