/*
 * Renders a named view to an HTML string through the view render service and shows it in a
 * dev-view element. When that view does not exist for the site, ChildContent is shown instead. The
 * content is chosen once at initialization, so later parameter changes do not render the view
 * again.
 */
using Microsoft.AspNetCore.Components;
using Elvavex.Web.Services;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Components;

public class DevViewComponent : ComponentBase
{
    [Parameter]
    public string ViewName { get; set; }

    [Parameter]
    public string SiteName { get; set; }

    [Parameter]
    public object Model { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Inject]
    private IViewRenderService viewRenderService { get; set; }

    [Inject]
    protected FrontRequestInfoService frontRequestInfoService { get; set; }


    private RenderFragment content;

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // An explicit SiteName is kept; otherwise it comes from the request state's site and may
        // remain null.
        SiteName ??= frontRequestInfoService.GetSite(await frontRequestInfoService.GetStateAsync())?.FullName;
        content = ChildContent;
        if (viewRenderService.ViewExist(SiteName, ViewName))
        {
            var html = await viewRenderService.RenderToStringAsync(SiteName, ViewName, Model);
            // The rendered HTML is inserted as raw markup, not encoded text.
            content = (builder) => builder.AddMarkupContent(0, html);
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dev-view");
        builder.AddContent(1, content);
        builder.CloseElement();
    }
}
