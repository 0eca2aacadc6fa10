/*
 * Shows the current site and page names, by default only to system administrators.
 */
using Elvavex.Web.Helpers;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Components;

public class FrontInfo: FrontComponentBase
{
    [Parameter]
    public bool SysAdminOnly { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing renders until the request state has loaded; with SysAdminOnly false, every user
        // sees the block.
        if (StateLoaded && (isSysadmin || !SysAdminOnly))
        {
            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, "\r\n        Site: ");
            // "(none)" stands in when no site or page is resolved.
            builder.AddContent(2, site?.FullName ?? "(none)");
            builder.AddMarkupContent(3, "\r\n        <br>\r\n        Page: ");
            builder.AddContent(4, page?.FullName ?? "(none)");
            builder.AddMarkupContent(5, "\r\n        <br>");
            builder.CloseElement();
        }
    }
}
