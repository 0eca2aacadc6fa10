/*
 * Puts an HTML editor implementation, taken from HtmlEditorService, inside an editable component
 * with two-way binding of Value. On every parameter set it gets the implementation if it does not
 * have one yet. It then rebuilds the args, which read the current Value, send edits through
 * valueChanged and close through closeEditor, and calls Initialize again. BuildRenderTree places
 * the implementation's fragment in a dev-html-editor element that carries the base's edit classes.
 * setNonFieldValue and getNonFieldValue let the base class read and write the edited value as
 * Value.
 */
using System;
using System.Threading.Tasks;
using Elvavex.Middlewares;
using Elvavex.Sites.Services.AccessControl;
using Elvavex.Web.Components;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components
{
    public class DevHtmlEditor : EditableComponentBase
    {

		[Inject]
		private HtmlEditorService htmlEditorService { get; set; } = null;

		[Parameter]
		public virtual HtmlEditorType EditorType { get; set; } = HtmlEditorType.Full;

		[Parameter]
		public Microsoft.AspNetCore.Components.EventCallback<string> ValueChanged { get; set; }

		[Parameter]
		public string Value { get; set; }

		protected IHtmlEditorImplementation implementation;

		protected HtmlEditorImplementationArgs implementationArgs;

		protected ElementReference elementRef { get; set; }

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "dev-component");
			builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) =>
			{
				if (e == null)
					return;
				e.ToString();
			}));
			builder.OpenElement(3, "dev-html-editor");
			builder.AddAttribute(4, "class", this.GetEditClasses() + " edit-hover");
			// The captured reference is replaced on each render that produces the element.
			builder.AddElementReferenceCapture(5, reference => this.elementRef = reference);
			builder.AddContent(6, this.implementation.RenderFragment(this.implementationArgs));
			builder.CloseElement();
			builder.CloseElement();
		}

		public override async Task SetParametersAsync(ParameterView parameters)
		{
			await base.SetParametersAsync(parameters);

			// The implementation is kept across parameter updates; only its args are rebuilt.
			if (this.implementation == null)
				this.implementation = this.htmlEditorService.GetEditorImplementation();

			this.implementationArgs = new HtmlEditorImplementationArgs
			{
				GetValue = () => this.Value,
				OnValueChanged = valueChanged,
				EditorType = this.EditorType,
				OnClose = closeEditor,
				InlineEditor = false
			};

			// Initialize runs on every parameter set, not only the first, with the freshly built
			// args.
			await this.implementation.Initialize(this.frontHtmlService, this.implementationArgs);
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();
		}

		protected async Task valueChanged(string v)
		{
			// The parent is notified before the local Value changes, so during the callback Value
			// still holds the previous text.
			await ValueChanged.InvokeAsync(v);
			this.Value = v;
		}

		protected virtual Task closeEditor(bool saveChanges)
		{
			// Both editing flags are reset, and the re-render goes through InvokeAsync so it runs
			// on the renderer's dispatcher.
			this.isEditing = false;
			this.editorInitialized = false;
			return this.InvokeAsync(StateHasChanged);
		}

		protected override void setNonFieldValue(object value)
		{
			this.Value = (string)value;
		}

		protected override T getNonFieldValue<T>()
		{
			// Boxing through object means T must be string or a type string converts to by
			// reference, such as object; for other types the cast throws InvalidCastException.
			return (T)(object)this.Value;
		}
	}


}
