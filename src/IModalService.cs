using Elvavex.Web.Models;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web
{
    /// <summary>
    /// Modal dialogs of one circuit or request: an editor for an editable target, a confirmation
    /// and a message. The implementation is Services/ModalService, shown by the ModalHost component.
    /// </summary>
    public interface IModalService
    {
        /// <summary>
        /// Opens the editor for the context's target (or for target, when given). onCloseAsync gets
        /// true for a confirmed dialog and the edited item; answering false keeps the dialog open.
        /// </summary>
        Task EditableAsync<T>(string title, object target, EditableContext editableContext, Func<bool, T, Task<bool>> onCloseAsync);

        Task ShowConfirmAsync(string title, string message, Func<ModalButtonType, Task<bool>> onClose);

        Task ShowExceptionAsync(Exception ex, bool showStacktrace = false, bool logException = true);

        Task ShowMessageAsync(MessageLevel level, string message);
    }
}
