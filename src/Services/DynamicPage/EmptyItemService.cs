/*
 * Serves the empty page item, keyed by DynamicPageItem.EmptyItem's UUID; its rendering writes no
 * output.
 */
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Services.DynamicPage;

public class EmptyItemService : PageItemServiceBase {

	public override string _DependencyKey => DynamicPageItem.EmptyItem.UUID;

	public override Func<RenderFragment> RenderComponent() {

		return () => builder => { };
	}
}
