/*
 * Keeps the list of open modal windows and raises the event that makes the host redraw. Each Show
 * or Editable method builds a ModalWindow with its buttons and a Result callback, then appends it
 * through OpenAsync, which raises OnChange. CloseAsync is the way back. It validates editors on
 * Ok, asks Result whether to close, and only then removes the window and raises OnChange again.
 */
using Elvavex.Helpers;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// The modal dialogs of one circuit or request: editors, confirmations and messages. The
    /// ModalHost component renders the open windows and reports the pressed buttons back.
    /// </summary>
    public class ModalService : IModalService
    {
        private readonly EditableService editableService;

        public ModalService(EditableService editableService)
        {
            this.editableService = editableService;
        }

        /// <summary>
        /// Windows are appended in the order they open and removed by reference when they close.
        /// </summary>
        public List<ModalWindow> Windows { get; } = new List<ModalWindow>();

        /// <summary>
        /// Raised when a window is opened or closed.
        /// </summary>
        public event Func<Task> OnChange;

        public Task EditableAsync<T>(string title, object target, EditableContext editableContext, Func<bool, T, Task<bool>> onCloseAsync)
        {
            // Without a context, one is made around target. A non-null target replaces the
            // context's own target, while a null target keeps it.
            editableContext ??= new EditableContext(target);
            if (target != null)
                editableContext.Target = target;
            var editable = editableService.GetEditable(editableContext.Target);
            var window = new ModalWindow
            {
                ModalOptions = new ModalOptions { Title = title, Buttons = ModalButton.GetButtons(ModalButtonType.Ok, ModalButtonType.Cancel) },
                TargetModel = editableContext.Target,
                editable = editable,
                context = editableContext,
                editableOptions = editable?.GetOptions(editableContext),
                editableIsCreate = editableContext.ForCreate,
                ModalService = this
            };
            // The context points back at its window, so code that holds only the context can reach
            // the window.
            editableContext.ModalWindow = window;
            // Result casts the context's current Target to T, so the edited object comes back to
            // the caller. The bool is true only for Ok.
            window.Result = (button, model) => onCloseAsync(button == ModalButtonType.Ok, (T)editableContext.Target);
            return OpenAsync(window);
        }

        public Task ShowConfirmAsync(string title, string message, Func<ModalButtonType, Task<bool>> onClose)
        {
            var window = new ModalWindow
            {
                ModalOptions = new ModalOptions { Title = title, Description = message, Buttons = ModalButton.GetButtons(ModalButtonType.Yes, ModalButtonType.No) },
                ModalService = this
            };
            window.Result = (button, model) => onClose(button);
            return OpenAsync(window);
        }

        public Task ShowExceptionAsync(Exception ex, bool showStacktrace = false, bool logException = true)
        {
            if (logException)
                ExceptionHelper.LogException<ModalService>(ex);
            var text = showStacktrace ? ex.GetFullStackTrace() : ex.Message;
            // Exceptions use a fixed title and the Error level, which ShowAsync turns into the
            // modal-error CSS class.
            return ShowAsync("Chyba", text, MessageLevel.Error);
        }

        public Task ShowMessageAsync(MessageLevel level, string message)
        {
            // Plain messages are shown without a title.
            return ShowAsync(null, message, level);
        }

        private Task ShowAsync(string title, string message, MessageLevel level)
        {
            // Message windows have a single Close button and a Result that always answers true, so
            // they always close. The level in lower case gives the CSS class, so Warning gives
            // modal-warning.
            var window = new ModalWindow
            {
                ModalOptions = new ModalOptions { Title = title, Description = message, CssClass = "modal-" + level.ToString().ToLower(), Buttons = ModalButton.GetButtons(ModalButtonType.Close) },
                ModalService = this,
                Result = (button, model) => Task.FromResult(true)
            };
            return OpenAsync(window);
        }

        private Task OpenAsync(ModalWindow window)
        {
            Windows.Add(window);
            // With no subscriber nothing is redrawn, and the window only sits in the list.
            return OnChange?.Invoke() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Called by the host when a button is pressed: the window closes unless its handler
        /// answers false.
        /// </summary>
        public async Task CloseAsync(ModalWindow window, ModalButtonType button)
        {
            // Only Ok on an editor runs validation; other buttons skip it. A failed validation
            // keeps the window open without calling Result.
            if (button == ModalButtonType.Ok && window.editable != null && !await validateAsync(window))
                return;
            // A window with no Result always closes. Otherwise, false from Result keeps it open,
            // for example when an editor's save handler rejects the data.
            if (window.Result == null || await window.Result(button, window.TargetModel))
            {
                Windows.Remove(window);
                if (OnChange != null)
                    await OnChange();
            }
        }

        /// <summary>
        /// Runs the validations of the editor's fields and the context's own check; the messages
        /// of the failed ones are shown and the editor stays open.
        /// </summary>
        private async Task<bool> validateAsync(ModalWindow window)
        {
            // Every field validation runs and every failing message is collected. The context's
            // own Validate runs only when none of them failed.
            var target = window.context.Target;
            var errors = new List<string>();
            foreach (var field in window.editable.GetFields(window.context))
                foreach (var validation in field.Validations)
                    if (!await validation.Validate(field, field.GetValue(target), target))
                        errors.Add(validation.ErrorMessage);
            if (errors.Any())
            {
                // The errors appear in another message window over the editor, one line per failed
                // validation.
                await ShowMessageAsync(MessageLevel.Error, string.Join("\n", errors));
                return false;
            }
            return await window.context.Validate();
        }
    }
}
