// Stands in for the DevMenu component of the web modules package, which the sub-page layouts that
// PageManager.CreateSubPages writes render: the published sub pages of the page keyed ModuleKey as
// links. Compiled into the example (it needs the web layer's types), not into Elvavex.Stubs.
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.WebModules.Components
{
    public class DevMenu : FrontComponentBase
    {
        [Parameter]
        public string ModuleKey { get; set; }

        [Inject]
        private IPageManager pageManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var parent = site == null ? null : new Page(site, ModuleKey).AsActual();
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", className);
            if (parent != null)
                foreach (var item in pageManager.SubPages(site, parent).Where(it => it.IsPublished).OrderBy(it => it.MenuIndex))
                {
                    builder.OpenElement(2, "li");
                    builder.OpenElement(3, "a");
                    builder.AddAttribute(4, "href", item.GetPageUrl(site));
                    builder.AddContent(5, item.MenuTitle ?? item.PageTitle);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            builder.CloseElement();
        }
    }
}
