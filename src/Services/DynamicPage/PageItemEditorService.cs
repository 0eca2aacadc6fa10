/*
 * Builds page-item services and wraps them in an editor for administrators.
 * PageItemFactory.CreateService first looks for a keyed IPageItemKeyService matching the item's
 * TypeName and, if none exists, resolves that name as a type through reflection. It then
 * initialises the service and checks admin rights in a fresh scope. For an admin, it wraps the
 * service in PageItemEditorService and initialises it again. The wrapper forwards Init and
 * IsEditable to the inner service and renders the factory's editor component around it, but a
 * PageHead item renders unwrapped.
 */
using System.Security.Principal;
using Elvavex.Authentication;
using Elvavex.Common;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Web.Services.DynamicPage;

public class PageItemEditorService : IPageItemService {

	private readonly IPageItemService innerService;

	public List<DefaultParameter> DefaultParameters { get; } = new List<DefaultParameter>();

	public bool AllowMultiple { get; set; } = true;

	private Page page;
	private DynamicPageItem item;
	private readonly IPageItemFactory pageItemFactory;

	public PageItemEditorService(IPageItemService innerService, IPageItemFactory pageItemFactory) {
		this.innerService = innerService;
		this.pageItemFactory = pageItemFactory;
	}

	public void Init(Page page, DynamicPageItem item) {
		this.page = page;
		this.item = item;

		// The inner service gets the same page and item, so the editor component and the wrapped
		// service work on matching state.
		innerService.Init(page, item);
	}

	public bool IsEditable(DynamicPageItem item, IPrincipal user) => innerService.IsEditable(item, user);

	public Func<RenderFragment> RenderComponent() {
		// This compares the literal type name "PageHead", not a key or UUID.
		if (item.TypeName == "PageHead")
			return innerService.RenderComponent();

		return () => builder => {
			builder.OpenComponent(0, pageItemFactory.DynamicPageEditorComponentType);
			builder.AddAttribute(1, nameof(DynamicPageEditorComponent.Page), page);
			builder.AddAttribute(2, nameof(DynamicPageEditorComponent.PageItem), item);
			builder.AddAttribute(3, nameof(DynamicPageEditorComponent.ItemService), innerService);
			builder.CloseComponent();
		};
	}

}

public abstract class PageItemFactory : IPageItemFactory {
	private readonly IServiceProvider provider;

	public abstract Type DynamicPageHeadComponentType { get; }

	public abstract Type DynamicPageEditorComponentType { get; }

	protected PageItemFactory(IServiceProvider provider) {
		this.provider = provider;
	}

	public virtual IPageItemService CreateService(Page page, DynamicPageItem item) {
		
		using (DebugHelper.Step($"PageItemFactory.CreateService+Init({page.FullName}, {item.UUID})")) {
			// pitem service
			IPageItemService pitem = Environment.GetService<IPageItemKeyService>(item.TypeName, false);
			// A keyed service is used first, and reflection is tried only when no key matches.
			if (pitem == null) {
				Type? compType = ReflectionHelper.FindType(item.TypeName, true);
				if (compType == null)
					throw new Exception($"Type '{item.TypeName}' not found and no IPageItemService with key '{item.TypeName}' is registered.");

				// If the resolved object does not implement IPageItemService, this cast throws.
				pitem = (IPageItemService)Environment.GetService(compType, null, false)!;
			}
			// init
			pitem.Init(page, item);

			// handel editor
			using var scope = provider.CreateScope();
			var auth = scope.ServiceProvider.GetRequiredService<IElvavexAuthService>();
			if (auth.IsAdmin()) {
				pitem = new PageItemEditorService(pitem, this);
				// Init on the wrapper calls the inner Init a second time, so the inner
				// initialisation has to tolerate repeated calls.
				pitem.Init(page, item);
			}

			return pitem;
		}
	}
}
