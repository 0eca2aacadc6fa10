/*
 * Renders an admin page by one of two routes, chosen each time parameters are set. The first is a
 * compiled component named after CodeName, found by reflection, which receives this page as its
 * AdminPage parameter. Otherwise a view for the site and CodeName is rendered to HTML, with
 * ChildContent as the fallback. BuildRenderTree wraps whichever fragment was chosen in a div whose
 * class carries CodeName.
 */
namespace Elvavex.Web.Components.Admin;

using Elvavex.Helpers;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

public class TemplatedAdminPage : ComponentBase
{
    [Parameter] public string SiteName { get; set; }
    [Parameter] public object Model { get; set; }
    [Parameter] public string CodeName { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Inject] IViewRenderService viewRenderService { get; set; }
    [Inject] protected FrontRequestInfoService frontRequestInfoService { get; set; }

    RenderFragment content;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        var startup = ReflectionHelper.FindType("Startup", true);
        if (startup != null) {
            // Takes the first segment of Startup's full name as the root namespace: with Startup
            // in App.Web and CodeName "Users", the type looked for is App.Components.Users.
            var typeName = startup.FullName.Split('.')[0] + ".Components." + CodeName;
            var type = ReflectionHelper.FindType(typeName, true);
            if (type != null) {
                content = (builder =>
                {
                    builder.OpenComponent(1, type);
                    builder.AddAttribute(2, "AdminPage", this);
                    builder.CloseComponent();
                });
                // The component route returns here, so SiteName is not defaulted and no view is
                // rendered.
                return;
            }
        }
        SiteName = SiteName ?? frontRequestInfoService.GetSite()?.FullName;
        var html = viewRenderService.ViewExist(SiteName, CodeName) ? await viewRenderService.RenderToStringAsync(SiteName, CodeName, Model) : null;
        // With no view or no HTML, ChildContent is shown, and the div stays empty if that is null
        // too.
        content = html != null ? builder => builder.AddMarkupContent(0, html) : ChildContent;
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "templated-admin-page templated-admin-page-" + StringHelper.FormatAsClassname(CodeName));
        builder.AddContent(2, content);
        builder.CloseElement();
    }
}
