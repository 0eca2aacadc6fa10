/*
 * Holds the data passed into and out of a modal dialog. The init arguments carry options and an
 * initial value, and the result arguments carry the pressed button's code and the result. The
 * ModalWindow object holds the dialog's content, callbacks, state and editable context.
 */
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvavex.Web
{
    public class ModalInitArgs<T> 
    {
        public ModalOptions Options { get; set; }
        public T InitialValue { get; set; }
    }

    public class ModalResultArgs<T>
    {
        public int ResultButtonCode { get; set; }
        /// <summary>
        /// ResultButtonCode is the int form of ModalButtonType, the same encoding ModalButton.Type
        /// uses, so a button's Type casts back to its enum here.
        /// </summary>
        public ModalButtonType ResultButton => (ModalButtonType)ResultButtonCode;
        public T Result { get; set; }
    }

    public class ModalWindow : IModalWindow
    {
        public ModalWindow()
        {
            ModalOptions = new ModalOptions() { Size = ModalDisplaySize.Default };
        }        

        public ModalOptions ModalOptions { get; set; }
        public Func<ModalButtonType, object, Task<bool>> Result { get; set; }
        public RenderFragment Content { get; set; }
        public object TargetModel { get; set; }
        public IEditable editable { get; set; }
        public EditableContext context { get; internal set; }

        public RenderFragment editableRender { get; set; }
        public Func<object> getResultModel { get; set; }
        public EditableOptions editableOptions { get; internal set; }
        public bool editableIsCreate { get; internal set; }
        public Dictionary<string, object> State { get; set; }
        public IModalService ModalService { get; internal set; }
    }
}
