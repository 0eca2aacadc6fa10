using Elvavex.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Linq.Expressions;

namespace Elvavex.Web.Components
{
	using Helpers;
	using Sites;

	public abstract partial class FrontComponentBase
	{
		public virtual RenderFragment RenderField<TModel>(
		TModel model,
			Expression<Func<TModel, object>> property,
			string title,
			string name = "",
			string prefix = "",
			FieldEditorType editorType = FieldEditorType.TextBox,
			bool usePlaceholder = false,
			Func<Expression<Func<TModel, object>>, object, Task> setValue = null,
			bool translate = true)
		{


			// The title is used as a label key and translated only when it has text. Otherwise it
			// is used verbatim as markup.
			var titleMarkup = (translate && !string.IsNullOrWhiteSpace(title))
				? RawLabelString(title, "front", true)
				: ((MarkupString)title);

			var propertyName = prefix + ReflectionHelper.GetPropertyName(property);
			var placeholder = usePlaceholder ? titleMarkup.ToString() : null;
			// By default the value is written straight onto model through the property expression.
			if (setValue == null)
				setValue = (p, v) =>
				{
					ReflectionHelper.SetPropertyValue<TModel, object>(p, model, v);
					return Task.CompletedTask;
				};
			return (b) =>
			{

				b.OpenElement(0, "div");
				b.OpenElement(1, "div");
				b.AddAttribute(2, "class", $"order-row form-item-" + propertyName);
				// The label goes before the input unless the title is empty, the title is shown as
				// a placeholder, or the editor is a checkbox, whose label comes after it below.
				if (!StringHelper.IsNullOrEmpty(titleMarkup.ToString(), true) && editorType != FieldEditorType.CheckBox && !usePlaceholder)
				{

					b.OpenElement(3, "label");
					// Hyphens are changed to underscores in the for attribute. The input ids are
					// not set here, so the match depends on the id the input gets elsewhere.
					b.AddAttribute(4, "for", propertyName.Replace("-", "_"));
					b.AddAttribute(5, "class", $"order-{propertyName}");
					b.AddContent(6, titleMarkup);
					b.CloseElement();
				}

				switch (editorType)
				{
					case FieldEditorType.TextBox:
						// The property is rebound as a string expression on model, so that the
						// form validation message can resolve the field.
						var ve = ReflectionHelper.InvokeMemberExpression<TModel, string>(property, model);

						b.OpenComponent<InputText>(7);
						b.AddComponentParameter(8, "placeholder", placeholder);
						// The expression is compiled on every render to read the current value.
						b.AddComponentParameter(9, "Value", ve.Compile().Invoke());
						b.AddComponentParameter(10, "ValueExpression", ve);
						b.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, async v => await setValue(property, v)));
						b.AddComponentParameter(12, "class", $"form-control");
						b.CloseComponent();
						b.AddMarkupContent(13, @"
                        ");
						b.CreateValidationMessage<string>(14, 15, ve);
						break;
					case FieldEditorType.TextArea:
						var e = ReflectionHelper.InvokeMemberExpression<TModel, string>(property, model);

						b.OpenComponent<InputTextArea>(16);
						b.AddComponentParameter(83, "placeholder", placeholder);
						b.AddComponentParameter(17, "Value", e.Compile().Invoke());
						b.AddComponentParameter(18, "ValueExpression", e);
						b.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, async v => await setValue(property, v)));
						b.AddComponentParameter(20, "class", $"form-control");
						b.CloseComponent();
						b.AddMarkupContent(21, @"
                        ");
						b.CreateValidationMessage<string>(22, 23, e);
						break;
					case FieldEditorType.CheckBox:
						// The checkbox path reads the property as bool, so it requires a bool
						// property.
						var f = ReflectionHelper.InvokeMemberExpression<TModel, bool>(property, model);

						b.OpenComponent<InputCheckbox>(24);
						b.AddComponentParameter(25, "Value", f.Compile().Invoke());
						b.AddComponentParameter(26, "ValueExpression", f);
						b.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, async v => await setValue(property, v)));
						b.AddComponentParameter(28, "class", $"form-control");
						b.CloseComponent();
						b.AddMarkupContent(29, @"
                        ");

						b.OpenElement(30, "label");
						b.AddAttribute(31, "for", propertyName.Replace("-", "_"));
						b.AddAttribute(32, "class", $"order-{propertyName}");
						b.AddContent(33, titleMarkup);
						b.CloseElement();
						b.AddMarkupContent(34, @"
                        ");
						b.CreateValidationMessage<bool>(35, 36, f);
						break;
				}
				// Sequence numbers are fixed literals, 0 to 82, across all fragments in this
				// class. Reusing a number within one fragment breaks Blazor's diffing.
				b.AddMarkupContent(37, "<div class=\"cl\"></div>");
				b.CloseElement();
				b.CloseElement();


			};
		}

		public virtual RenderFragment ComponentLoading() => __builder2 =>
		{
			__builder2.AddMarkupContent(38, "<component-loading><span>Načítám...</span>\r\n        <br>\r\n        <a href=\"javascript:document.location.reload();\">Obnovit stránku</a></component-loading>\r\n");
		};

		public virtual RenderFragment ContentLoading(string className = "") => __builder2 =>
		{
			__builder2.OpenElement(39, "content-loading");
			__builder2.AddAttribute(40, "class", className);
			__builder2.OpenElement(41, "img");
			__builder2.AddAttribute(42, "src", frontHtmlService.ThemeFileUrl("images/content-loader.gif"));
			__builder2.AddAttribute(43, "alt", "loading");
			__builder2.AddAttribute(44, "title");
			__builder2.CloseElement();
			__builder2.CloseElement();
		};

		protected virtual RenderFragment AdminHover(RenderFragment content) => __builder2 =>
		{
			__builder2.OpenElement(45, "component-admin-hover");
			__builder2.AddContent(46, content);
			__builder2.CloseElement();
		};

		protected virtual RenderFragment EditMenu(Func<Task> editClick, bool withAdminHover = true, string title = "Upravit", string cssClass = "edit")
		{
			// A null fragment renders nothing, so non-admins get no menu markup.
			if (!isAdmin)
				return null;

			RenderFragment edit = __builder2 =>
			{
				__builder2.OpenElement(47, "component-a");
				__builder2.AddAttribute(48, "class", cssClass);
				__builder2.AddAttribute(49, "title", title);
				__builder2.AddAttribute(50, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, editClick));
				Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder2, 51, "onclick", true);
				Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder2, 52, "onclick", true);
				__builder2.AddContent(53, title);
				__builder2.CloseElement();
			};

			return withAdminHover ? AdminHover(edit) : edit;
		}

		public virtual RenderFragment ComponentMenu(bool allowEditConfig, RenderFragment content = null) 
		{
			if (!isAdmin)
				return null;

			return __builder2 =>
			{
				__builder2.OpenElement(54, "component-hover");
				__builder2.OpenElement(55, "component-menu");
				__builder2.OpenElement(56, "component-menu-name");
				__builder2.AddContent(57, menuTitle);
				__builder2.CloseElement();
				if (content != null)
				{
					__builder2.AddContent(58, content);
				}
				// The settings button needs the caller to allow it and a sysadmin. Plain admins
				// see only the name and the extra content.
				if (allowEditConfig && isSysadmin)
				{
					__builder2.OpenElement(59, "component-button");
					__builder2.AddAttribute(60, "class", "settings");
					__builder2.AddAttribute(61, "title", "Nastavení");
					__builder2.AddAttribute(62, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, editConfig));
					Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder2, 63, "onclick", true);
					Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder2, 64, "onclick", true);
					__builder2.AddContent(65, "SETTINGS");
					__builder2.CloseElement();
				}
				__builder2.CloseElement();
				__builder2.CloseElement();
			};

		}
		protected virtual RenderFragment RenderContent<TModel>(TModel model, RenderFragment<TModel> render, RenderFragment componentMenu = null) where TModel : IComponentModel => __builder2 =>
		{
			__builder2.OpenElement(66, "div");
			__builder2.AddAttribute(67, "class", "dev-component");
			__builder2.OpenElement(68, "div");
			__builder2.AddAttribute(69, "class", GetEditClasses());
			__builder2.AddContent(70, ComponentMenu(true, componentMenu));
			// The model is rendered only after request state has loaded. Before that, the loading
			// placeholder is shown.
			if (StateLoaded)
			{
				__builder2.AddContent(71, render(model));
			}
			else
			{
				__builder2.AddContent(72, ComponentLoading());
			}
			__builder2.CloseElement();
			__builder2.CloseElement();
			__builder2.AddMarkupContent(73, "\r\n");
		};

		public RenderFragment LabelWithLink(string link, string linkClass, string key, string value, string category = null)
		{
			// For administrators the link is disabled, so a click edits the label instead of
			// navigating.
			if (isAdmin)
				return __builder2 =>
				{
					__builder2.OpenElement(74, "a");
					__builder2.AddAttribute(75, "href", link);
					__builder2.AddAttribute(76, "onclick", "return false;");
					__builder2.AddAttribute(77, "class", linkClass);
					__builder2.AddContent(78, editableService.Label(key, value, site.FullName, category));
					__builder2.CloseElement();
				};
			else
				return __builder2 =>
				{
					__builder2.OpenElement(79, "a");
					__builder2.AddAttribute(80, "href", link);
					__builder2.AddAttribute(81, "class", linkClass);
					__builder2.AddContent(82, editableService.RawLabel(key, value, site.FullName, category));
					__builder2.CloseElement();
				};
		}	
	}
}
