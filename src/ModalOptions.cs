/*
 * Settings bag for a modal dialog. By default it uses the default size, allows the close button,
 * does not close on the background, has the default edit type, and starts with an empty Buttons
 * dictionary rather than null. CustomActions can be set only from within this assembly.
 */
using Elvavex.Web.Models;
using System.Collections.Generic;

namespace Elvavex.Web
{
    public class ModalOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string CssClass { get; set; }        
        public ModalDisplaySize Size { get; set; } = ModalDisplaySize.Default;
        public bool AllowCloseButton { get; set; } = true;
        public bool AllowCloseBackground { get; set; } = false;
        public Dictionary<string, ModalButton> Buttons { get; set; } = new Dictionary<string, ModalButton>();                
        public object Content { get; set; }
        public string WindowClass { get; set; }        
        public ModalEditType EditType { get; set; } = ModalEditType.Default;
        public IEnumerable<IEditableAction> CustomActions { get; internal set; }
    }
}
