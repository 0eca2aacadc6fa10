/*
 * Renders the page-head item, keyed by the PageHeadItem UUID, as the head component type that the
 * injected factory supplies.
 */
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Services.DynamicPage;

public class PageHeadService : PageItemServiceBase {

	private readonly IPageItemFactory pageItemFactory;

	public PageHeadService(IPageItemFactory pageItemFactory) {
		this.pageItemFactory = pageItemFactory;
	}

	public override string _DependencyKey => DynamicPageItem.PageHeadItem.UUID;

	public override Func<RenderFragment> RenderComponent() {

		return () => builder => {
			builder.OpenComponent(0, pageItemFactory.DynamicPageHeadComponentType);
			// The page is the base-class field that Init stores, so this fragment must not run
			// before Init has been called.
			builder.AddAttribute(1, nameof(DynamicPageHeadComponent.Page), page);
			builder.CloseComponent();
		};

	}
}
