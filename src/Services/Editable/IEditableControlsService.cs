using Elvavex.Common;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Microsoft.AspNetCore.Components;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.Editable;

/// <summary>
/// Says how much of a field a custom control renders.
/// </summary>
public enum EditableControlRenderType
{
    /// <summary>
    /// Renders only control, caller renders label etc.
    /// </summary>
    EditorOnly,

    /// <summary>
    /// Renders a full field, including label etc.
    /// </summary>
    Field
}

/// <summary>
/// Custom edit control found by its key.
/// </summary>
public interface ICustomEditableControl : IKeyService<string>
{
    string Key { get; }

    RenderFragment Render(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange);

    /// <summary>
    /// Can differ per field and target, so the caller asks before rendering.
    /// </summary>
    EditableControlRenderType GetRenderType(IEditable editable, EditableFieldInfo field, object target);
}
