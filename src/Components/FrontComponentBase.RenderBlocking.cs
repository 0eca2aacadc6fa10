/*
 * Suspends a component's rendering for a using scope; a nested scope that found rendering already
 * blocked leaves it blocked on Dispose, so only the outermost restores it.
 */
using Microsoft.AspNetCore.Components;
using static Elvavex.Web.Components.FrontComponentBase;

namespace Elvavex.Web.Components
{
	public abstract partial class FrontComponentBase
	{
		protected class RenderBlocking : IDisposable
		{
			FrontComponentBase component;
			bool renderAllowed;
			public RenderBlocking(FrontComponentBase component)
			{
				this.component = component;
				this.renderAllowed = component.allowRender;
				this.component.allowRender = false;
			}
			public void Dispose()
			{
				if (renderAllowed)
					component.allowRender = true;
			}
		}
	}
}
