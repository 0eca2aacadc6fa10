/*
 * Renders a label's formatted value inside a clickable span. Clicking it opens the label's editor
 * in the modal through EditableService. After the edit is saved, the component re-renders so the
 * saved text is shown.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace Elvavex.Web.Components.Editable
{
    /// <summary>
    /// A label as an admin sees it: its text, which opens the label's editor in the modal on click
    /// and shows the saved text afterwards.
    /// </summary>
    public class LabelEditor : ComponentBase
    {
        [Parameter]
        public Label Label { get; set; }

        [Parameter]
        public object[] FormatingParameters { get; set; }

        [Inject]
        protected EditableService editableService { get; set; }

        [Inject]
        protected IModalService modalService { get; set; }

        /// <summary>
        /// The re-render after saving goes through InvokeAsync, so StateHasChanged runs on this
        /// component's dispatcher whichever context the save callback comes from.
        /// </summary>
        private Task edit() => editableService.EditAndSaveAsync(modalService, Label, afterSave: l => InvokeAsync(StateHasChanged));

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "editable-label");
            builder.AddAttribute(2, "data-label", Label.Name);
            builder.AddAttribute(3, "data-category", Label.Category);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, edit));
            // A null Value is treated as empty text before formatting. The formatted result is
            // added as raw markup, so it is not HTML-encoded.
            builder.AddMarkupContent(5, (Label.Value ?? "").FormatWith(FormatingParameters));
            builder.CloseElement();
        }
    }
}
