/*
 * Control for one editable field that holds the field, the editable and its context; RenderField
 * takes a callback producing the editor fragment, so any editor, including RenderEditor's own, can
 * be wrapped.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Models.Admin
{
    public interface IEditableFieldControl
    {
        RenderFragment RenderField(System.Func<RenderFragment> renderEditor);
        RenderFragment RenderEditor();

        EditableFieldInfo Field { get; set; }
        IEditable Editable { get; set; }
        EditableContext EditableContext { get; set; }
    }
}
