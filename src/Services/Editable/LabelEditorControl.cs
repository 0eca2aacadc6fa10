using Elvavex.Sites;
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Editable;
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.Editable
{
    /// <summary>
    /// The "Label" control that EditableService.Label renders for admins: the label of the
    /// context's target, editable in place (LabelEditor).
    /// </summary>
    public class LabelEditorControl : ICustomEditableControl, ILabelEditor
    {
        public string Key => "Label";

        public int Priority => 1;

        public object FormatingParameters { get; set; }

        public int CompareKey(string compareTo) => Key.CompareTo(compareTo);

        public RenderFragment Render(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange)
        {
            // The parameters are taken now, before the next label sets its own.
            var parameters = FormatingParameters as object[];
            return builder =>
            {
                builder.OpenComponent<LabelEditor>(0);
                builder.AddComponentParameter(1, nameof(LabelEditor.Label), (Label)editableContext.Target);
                builder.AddComponentParameter(2, nameof(LabelEditor.FormatingParameters), parameters);
                builder.CloseComponent();
            };
        }

        public EditableControlRenderType GetRenderType(IEditable editable, EditableFieldInfo field, object target) => EditableControlRenderType.EditorOnly;
    }
}
