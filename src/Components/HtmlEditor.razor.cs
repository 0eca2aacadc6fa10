/*
 * Displays a stored HTML value and lets admins switch it into an editing mode that a pluggable
 * editor implementation renders. SetParametersAsync applies Value, replaces an EditorType of None
 * with Full, gets the implementation once from HtmlEditorService, and rebuilds the callback args
 * on every pass. It then awaits request state before the base call. Once StateLoaded is true,
 * BuildRenderTree draws either the editing surface or the value as raw markup. Edits come back
 * through valueChanged, and closeEditor clears the editing flags and re-renders.
 */
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.Helpers;

namespace Elvavex.Web.Components;

public class HtmlEditor : EditableComponentBase
{
    /// <summary>
    /// Assigned only on the first SetParametersAsync call and reused afterwards; the editing branch
    /// of BuildRenderTree dereferences it.
    /// </summary>
    protected IHtmlEditorImplementation implementation;
    /// <summary>
    /// Replaced on every parameter pass; its delegates point back at this instance, so the
    /// implementation reads Value and reports edits and closes here.
    /// </summary>
    protected HtmlEditorImplementationArgs implementationArgs;

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the renderer can match frames between
    /// renders; RenderMenu uses its own numbers 42 to 50 inside its fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dev-component");
        builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs e) =>
        {
            if (e == null)
                return;
            e.ToString();
        }));
        // Propagation is stopped only while editing is allowed and active, so clicks inside the
        // editor do not reach enclosing handlers.
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 3, "onclick", isEditing && AllowEdit);
        builder.OpenElement(4, "dev-html-editor");
        builder.AddAttribute(5, "class", GetEditClasses() + " edit-hover");
        // elementRef is overwritten with the rendered element each time the renderer attaches it.
        builder.AddElementReferenceCapture(6, (reference) => { elementRef = reference; });

        DebugHelper.Debug(this, $"HtmlEditor.Render() {GetType().Name} StateLoaded: '{StateLoaded}'");
        // Until state is loaded only the two empty wrapper elements are emitted.
        if (StateLoaded)
        {
            if (isAdmin && AllowEdit)
            {
                builder.OpenElement(7, "dev-hidden");
                builder.AddAttribute(8, "style", "display: none;");
                builder.AddContent(9, "Site: ");
                builder.AddContent(10, site?.FullName);
                builder.AddContent(11, " Type: ");
                builder.AddContent(12, EditorType);
                builder.CloseElement();
                builder.AddContent(13, RenderMenu());
            }

            if (isEditing && AllowEdit)
            {
                builder.AddMarkupContent(14, "<dev-editting-backdrop></dev-editting-backdrop>\r\n                ");
                builder.OpenElement(15, "dev-editting");

                // When ExternalButtons is set, this component draws save, exit and clear controls
                // itself above the implementation's fragment.
                if (implementationArgs.ExternalButtons)
                {
                    builder.OpenElement(16, "component-edit-menu");

                    builder.OpenElement(17, "component-a");
                    builder.AddAttribute(18, "class", "save");
                    builder.AddAttribute(19, "title", "Uložit");
                    // closeEditor in this class ignores the saveChanges flag; only overrides can
                    // act on true versus false.
                    builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => closeEditor(true)));
                    WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 21, "onclick", true);
                    builder.AddContent(22, "SAVE");
                    builder.CloseElement();

                    builder.AddMarkupContent(23, "\r\n                        ");
                    builder.OpenElement(24, "component-a");
                    builder.AddAttribute(25, "class", "exit");
                    builder.AddAttribute(26, "title", "Zavřít");
                    builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => closeEditor(false)));
                    WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 28, "onclick", true);
                    builder.AddContent(29, "EXIT");
                    builder.CloseElement();

                    builder.AddMarkupContent(30, "\r\n                        ");
                    builder.OpenElement(31, "component-a");
                    builder.AddAttribute(32, "class", "clear");
                    builder.AddAttribute(33, "title", "Vyčistit");
                    // Clearing sets Value to an empty string, raises ValueChanged with it, then
                    // closes as a save.
                    builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => clearEditor()));
                    WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 35, "onclick", true);
                    builder.AddContent(36, "CLEAR");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                // implementationArgs is always non-null here because SetParametersAsync assigns it
                // before any render.
                builder.AddContent(37, implementation.RenderFragment.Invoke(implementationArgs));
                builder.CloseElement();
            }
            else
            {
                // The placeholder appears only for admins who may edit; everyone else gets
                // getContent even when the value is blank.
                if (AllowEdit && isAdmin && isEmpty())
                {
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "empty-text");
                    builder.AddContent(40, htmlEditorService.GetEmptyText(this.site));
                    builder.CloseElement();
                }
                else builder.AddContent(41, getContent());
            }
        }
        else StateLoaded.ToString();

        builder.CloseElement();
        builder.CloseElement();
    }

    [Microsoft.AspNetCore.Components.Parameter]
    public virtual HtmlEditorType EditorType { get; set; } = HtmlEditorType.None;

    [Microsoft.AspNetCore.Components.Parameter]
    public EventCallback<string> ValueChanged { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public string? Value { get; set; }

    [Microsoft.AspNetCore.Components.Inject] private HtmlEditorService htmlEditorService { get; set; } = null!;
    protected ElementReference elementRef { get; set; }

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        parameters.SetParam(this, it => it.Value);
        // Example: a parent that passes None, or passes nothing so the default None remains, gets
        // Full; a parent that passes any other type gets that type unchanged.
        var type = EditorType == HtmlEditorType.None ? HtmlEditorType.Full : EditorType;
        parameters.SetParam(this, it => it.EditorType, type);

        if (implementation == null) implementation = htmlEditorService.GetEditorImplementation();
        implementationArgs = new()
        {
            GetValue = () => Value,
            OnValueChanged = valueChanged,
            EditorType = EditorType,
            OnClose = closeEditor,
        };
        
        // Runs on every parameter pass with the fresh args, not only on the first.
        await implementation.Initialize(frontHtmlService, implementationArgs);
        await frontRequestInfoService.GetStateAsync(FrontRequestInfoService.DefaultLoadWaitTime, true);
        await base.SetParametersAsync(parameters);
    }

    /// <summary>
    /// The callback is awaited before Value is assigned, so the parent sees the new text while
    /// Value still holds the old one.
    /// </summary>
    protected async Task valueChanged(string v)
    {
        await ValueChanged.InvokeAsync(v);
        Value = v;
    }

    /// <summary>
    /// StateHasChanged goes through InvokeAsync so that callers from the implementation can trigger
    /// the re-render on the renderer's context.
    /// </summary>
    protected virtual Task closeEditor(bool saveChanges)
    {
        isEditing = false;
        editorInitialized = false;
        return InvokeAsync(StateHasChanged);
    }

    protected virtual async Task clearEditor()
    {
        this.Value = "";
        await ValueChanged.InvokeAsync("");
        await closeEditor(true);
    }

    /// <summary>
    /// A no-op unless the user is an admin who is not already editing, so repeated clicks on the
    /// edit button do not re-render.
    /// </summary>
    protected virtual async Task blockClick()
    {
        if (isAdmin && !isEditing)
        {
            isEditing = true;

            await InvokeAsync(StateHasChanged);
        }
    }

    protected override void setNonFieldValue(object? value) => Value = (string?)value;
    /// <summary>
    /// A null Value cast to a value-type T throws, and a T that string cannot convert to throws
    /// InvalidCastException.
    /// </summary>
    protected override T getNonFieldValue<T>() => (T)(object?)Value;

    protected virtual MarkupString getContent()
    {
        DebugHelper.Debug(this, $"HtmlEditor.getContent() {GetType().Name} value: '{Value}'");
        return (MarkupString)(Value ?? null);
    }

    protected virtual bool isEmpty()
    {
        // Example: "  <p></p> " trims to "<p></p>" and counts as empty, whereas "<p> </p>" does
        // not.
        return string.IsNullOrWhiteSpace(this.Value) || this.Value.Trim() == "<p></p>";
    }

    public override string GetEditClasses()
    {
        // The emptyhtml class is appended when isEmpty is true, which the empty-text styling
        // depends on.
        return $"{base.GetEditClasses()}{(isEmpty() ? "emptyhtml" : "")}";
    }

    protected RenderFragment RenderMenu()
    {
        // Builds the admin edit button, which calls blockClick and stops the click from also
        // firing the wrapper's handler.
        return builder =>
        {
            builder.AddMarkupContent(42, "\r\n\r\n        ");
            builder.OpenElement(43, "component-admin-hover");
            builder.OpenElement(44, "component-a");
            builder.AddAttribute(45, "class", "edit");
            builder.AddAttribute(46, "title", "Upravit");
            builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(47, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, blockClick));
            WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 48, "onclick", true);

            builder.AddContent(49, "UPRAVIT");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n\r\n        ");
        };
    }
}
