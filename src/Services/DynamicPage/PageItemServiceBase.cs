/*
 * Base classes for services that render one dynamic page item. Subclasses fill DefaultParameters
 * before Init. Init stores the page and item, links the item back to its page, and writes each
 * declared parameter's default into the item where the item's value is null. RenderComponent
 * returns a fragment factory. The generic variant opens component T and passes every declared
 * parameter as an attribute. RenderAsync hosts that fragment in a server-prerendered component so
 * MVC views can show it.
 */
using System.Security.Principal;
using Elvavex.Common;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;

namespace Elvavex.Web.Services.DynamicPage;

public interface IPageItemKeyService : IPageItemService, IKeyService<string> {
}

public abstract class PageItemServiceBase : IPageItemKeyService {

	public List<DefaultParameter> DefaultParameters { get; } = new List<DefaultParameter>();

	public bool AllowMultiple { get; set; } = true;

	protected Page page;
	protected DynamicPageItem pageItem;

	public abstract string _DependencyKey { get; }

	public abstract Func<RenderFragment> RenderComponent();

	public virtual void Init(Page page, DynamicPageItem item) {
		this.page = page;
		this.pageItem = item;
		item.Page = page;

		foreach (var par in DefaultParameters) {
			Type type = par.GetTargetType();
			// An existing value is kept, and only a null lookup is replaced by the default, which
			// can itself be null.
			object val = item.Parameters.GetValue(par.Name, type);
			item.Parameters.SetValue(par.Name, type, val ?? par.DefaultValue);
		}
	}

	/// <summary>
	/// Decides if admin can edit the item. Override to contol access for users different from admin. Editation is controlled via ElvavexAuthorizeAttribute on controller action.
	/// </summary>
	public virtual bool IsEditable(DynamicPageItem item, IPrincipal user) => false;

	public virtual int Priority => 1;

	/// <summary>
	/// string.CompareTo is culture-sensitive and returns 0 when the key equals compareTo.
	/// </summary>
	public int CompareKey(string compareTo) => _DependencyKey.CompareTo(compareTo);



	protected void AddDefaultParameter(string name, string title, EditFieldType type, object? defaultValue = null) {
		DefaultParameters.Add(new DefaultParameter() { Name = name, Title = title, Type = type, DefaultValue = defaultValue });
	}

	protected virtual object? getParamValue(DefaultParameter par) {
		// Unlike Init, this reads the raw stored entry without type conversion, and a missing name
		// falls back to the default.
		return pageItem.Parameters.TryGetValue(par.Name, out object? val) ? val : par.DefaultValue;
	}

	public async Task<IHtmlContent> RenderAsync(IHtmlHelper htmlHelper) {

		// Support prerender
		return await htmlHelper.RenderComponentAsync<DevRenderFragmentComponent>(RenderMode.ServerPrerendered, new { getRenderComponet });
	}




	/// <summary>
	/// A null typed lookup stores value. For strings, with setOfEmptyString, an empty stored value
	/// such as "" is also replaced by value.
	/// </summary>
	protected void SetParameterIfNull<T>(string name, T value, bool setOfEmptyString = true) {
		if (pageItem.Parameters.GetValue<T>(name) == null)
			pageItem.Parameters.SetValue<string, object?>(name, value);
		if (setOfEmptyString && typeof(T) == typeof(string) && string.IsNullOrEmpty(pageItem.Parameters.GetValue<string>(name)))
			pageItem.Parameters.SetValue<string, object?>(name, value);
	}

	/// <summary>
	/// Each read calls RenderComponent again and so produces a new fragment factory.
	/// </summary>
	internal Func<RenderFragment> getRenderComponet => RenderComponent();
}

public abstract class PageItemServiceBase<T> : PageItemServiceBase where T : IComponent {

	public override Func<RenderFragment> RenderComponent() {
		return () => builder => {
			builder.OpenComponent<T>(0);
			// ToDictionary throws on duplicate names, so each parameter name may be declared only
			// once.
			builder.AddMultipleAttributes(1, DefaultParameters.ToDictionary(p => p.Name, p => getParamValue(p)));
			builder.CloseComponent();
		};
	}
}

public class DefaultParameter {
	public string Name { get; set; }

	public string Title { get; set; }

	public EditFieldType Type { get; set; }

	public object DefaultValue { get; set; }

	/// <summary>
	/// A non-null default decides the type; for example, a default of 5 gives Int32 whatever the
	/// field type. Otherwise the EditFieldType mapping is used.
	/// </summary>
	public Type GetTargetType() => DefaultValue != null ? DefaultValue.GetType() : Type.GetTargetType();
}
