/*
 * Renders a DevViewComponent item keyed "TemplateView". Its one ViewName parameter is edited as a
 * text box, and only system administrators may edit the item.
 */
using System.Security.Principal;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Services.DynamicPage;

public class ViewPageItemService : PageItemServiceBase<DevViewComponent> {

	public const string ServiceKey = "TemplateView";

	/// <summary>
	/// Registering under both the concrete type and IPageItemKeyService lets it be resolved
	/// directly or found by its key.
	/// </summary>
	public static void Register(IServiceCollection services) {
		services.AddTransient<ViewPageItemService>();
		services.AddTransient<IPageItemKeyService, ViewPageItemService>();
	}

	public ViewPageItemService () {
		DefaultParameters.Add(new DefaultParameter() { Name = nameof(DevViewComponent.ViewName), Type=EditFieldType.TextBox });
	}

	public override string _DependencyKey => ServiceKey;

	public override bool IsEditable (DynamicPageItem item, IPrincipal user) {
		return user.IsSysAdmin();
	}
}
