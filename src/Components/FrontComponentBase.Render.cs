/*
 * Builds the Blazor render fragments that front components share: labelled form fields bound to a
 * model property, loading placeholders, and admin edit and settings menus. Each method returns a
 * delegate that writes into a RenderTreeBuilder only when Blazor renders it, so it reads isAdmin,
 * isSysadmin, StateLoaded and the label helpers at that moment. RenderContent ties these together
 * by wrapping a model's template in classed divs under ComponentMenu. Admin-only fragments come
 * back as null for other users, and AddContent renders nothing for them.
 */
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
		/// <summary>
		/// Renders one form row for the selected property, with the editor chosen by editorType and
		/// a validation message bound to the same member. When setValue is not given, new values
		/// are written into model by ReflectionHelper, so model must be the instance the form
		/// edits.
		/// </summary>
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


			// With translation on and a non-blank title, the title serves as both key source and
			// default text of a "front" label; otherwise it is used as markup unchanged.
			var titleMarkup = (translate && !string.IsNullOrWhiteSpace(title))
				? RawLabelString(title, "front", true)
				: ((MarkupString)title);

			// The prefix is joined to the member name directly, so it must carry any separator,
			// e.g. "billing-".
			var propertyName = prefix + ReflectionHelper.GetPropertyName(property);
			var placeholder = usePlaceholder ? titleMarkup.ToString() : null;
			if (setValue == null)
				setValue = (p, v) =>
				{
					ReflectionHelper.SetPropertyValue<TModel, object>(p, model, v);
					return Task.CompletedTask;
				};
			return (b) =>
			{

				// Sequence numbers are fixed literals per call site so Blazor's diff can match
				// frames between renders.
				b.OpenElement(0, "div");
				b.OpenElement(1, "div");
				b.AddAttribute(2, "class", $"order-row form-item-" + propertyName);
				// A checkbox draws its label after the input instead, and placeholder mode shows
				// the title inside the editor, so neither gets a label here.
				if (!StringHelper.IsNullOrEmpty(titleMarkup.ToString(), true) && editorType != FieldEditorType.CheckBox && !usePlaceholder)
				{

					b.OpenElement(3, "label");
					b.AddAttribute(4, "for", propertyName.Replace("-", "_"));
					b.AddAttribute(5, "class", $"order-{propertyName}");
					b.AddContent(6, titleMarkup);
					b.CloseElement();
				}

				switch (editorType)
				{
					case FieldEditorType.TextBox:
						// The expression's compiled result is the current value, and the
						// expression itself becomes ValueExpression, which EditForm validation
						// uses to identify the field.
						var ve = ReflectionHelper.InvokeMemberExpression<TModel, string>(property, model);

						b.OpenComponent<InputText>(7);
						b.AddComponentParameter(8, "placeholder", placeholder);
						b.AddComponentParameter(9, "Value", ve.Compile().Invoke());
						b.AddComponentParameter(10, "ValueExpression", ve);
						// The callback passes the caller's original selector rather than ve, so a
						// custom setValue receives the expression it was given.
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
						// The property must yield a bool here; the checkbox takes no placeholder.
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
				b.AddMarkupContent(37, "<div class=\"cl\"></div>");
				b.CloseElement();
				b.CloseElement();


			};
		}

		/// <summary>
		/// Shown instead of a component's content while its request state is missing, with a link
		/// that reloads the page.
		/// </summary>
		public virtual RenderFragment ComponentLoading() => builder =>
		{
			builder.AddMarkupContent(38, "<component-loading><span>Načítám...</span>\r\n        <br>\r\n        <a href=\"javascript:document.location.reload();\">Obnovit stránku</a></component-loading>\r\n");
		};

		public virtual RenderFragment ContentLoading(string className = "") => builder =>
		{
			builder.OpenElement(39, "content-loading");
			builder.AddAttribute(40, "class", className);
			builder.OpenElement(41, "img");
			builder.AddAttribute(42, "src", frontHtmlService.ThemeFileUrl("images/content-loader.gif"));
			builder.AddAttribute(43, "alt", "loading");
			builder.AddAttribute(44, "title");
			builder.CloseElement();
			builder.CloseElement();
		};

		protected virtual RenderFragment AdminHover(RenderFragment content) => builder =>
		{
			builder.OpenElement(45, "component-admin-hover");
			builder.AddContent(46, content);
			builder.CloseElement();
		};

		/// <summary>
		/// Stopping propagation and the default action keeps the click from reaching enclosing
		/// handlers or links; non-admins get null.
		/// </summary>
		protected virtual RenderFragment EditMenu(Func<Task> editClick, bool withAdminHover = true, string title = "Upravit", string cssClass = "edit")
		{
			if (!isAdmin)
				return null;

			RenderFragment edit = builder =>
			{
				builder.OpenElement(47, "component-a");
				builder.AddAttribute(48, "class", cssClass);
				builder.AddAttribute(49, "title", title);
				builder.AddAttribute(50, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, editClick));
				Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 51, "onclick", true);
				Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(builder, 52, "onclick", true);
				builder.AddContent(53, title);
				builder.CloseElement();
			};

			return withAdminHover ? AdminHover(edit) : edit;
		}

		/// <summary>
		/// The settings button needs both allowEditConfig and a sysadmin; it calls editConfig,
		/// which does nothing unless a subclass overrides it.
		/// </summary>
		public virtual RenderFragment ComponentMenu(bool allowEditConfig, RenderFragment content = null) 
		{
			if (!isAdmin)
				return null;

			return builder =>
			{
				builder.OpenElement(54, "component-hover");
				builder.OpenElement(55, "component-menu");
				builder.OpenElement(56, "component-menu-name");
				builder.AddContent(57, menuTitle);
				builder.CloseElement();
				if (content != null)
				{
					builder.AddContent(58, content);
				}
				if (allowEditConfig && isSysadmin)
				{
					builder.OpenElement(59, "component-button");
					builder.AddAttribute(60, "class", "settings");
					builder.AddAttribute(61, "title", "Nastavení");
					builder.AddAttribute(62, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, editConfig));
					Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(builder, 63, "onclick", true);
					Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(builder, 64, "onclick", true);
					builder.AddContent(65, "SETTINGS");
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			};

		}
		/// <summary>
		/// Config editing is always allowed here, so only the sysadmin check decides the settings
		/// button. Until SetParametersAsync sets StateLoaded, render is not called and the loading
		/// markup appears.
		/// </summary>
		protected virtual RenderFragment RenderContent<TModel>(TModel model, RenderFragment<TModel> render, RenderFragment componentMenu = null) where TModel : IComponentModel => builder =>
		{
			builder.OpenElement(66, "div");
			builder.AddAttribute(67, "class", "dev-component");
			builder.OpenElement(68, "div");
			builder.AddAttribute(69, "class", GetEditClasses());
			builder.AddContent(70, ComponentMenu(true, componentMenu));
			if (StateLoaded)
			{
				builder.AddContent(71, render(model));
			}
			else
			{
				builder.AddContent(72, ComponentLoading());
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(73, "\r\n");
		};

		/// <summary>
		/// For admins the link's navigation is cancelled so clicking the editable label stays on
		/// the page; others get a plain link with the raw label.
		/// </summary>
		public RenderFragment LabelWithLink(string link, string linkClass, string key, string value, string category = null)
		{
			if (isAdmin)
				return builder =>
				{
					builder.OpenElement(74, "a");
					builder.AddAttribute(75, "href", link);
					builder.AddAttribute(76, "onclick", "return false;");
					builder.AddAttribute(77, "class", linkClass);
					builder.AddContent(78, editableService.Label(key, value, site.FullName, category));
					builder.CloseElement();
				};
			else
				return builder =>
				{
					builder.OpenElement(79, "a");
					builder.AddAttribute(80, "href", link);
					builder.AddAttribute(81, "class", linkClass);
					builder.AddContent(82, editableService.RawLabel(key, value, site.FullName, category));
					builder.CloseElement();
				};
		}	
	}
}
