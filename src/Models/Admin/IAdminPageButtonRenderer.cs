/*
 * Turns an admin page button into a fragment rendered with the page context.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Models.Admin;

public interface IAdminPageButtonRenderer
{
    RenderFragment<AdminPageContext> Render(IAdminPageButton button, object page, string key);
}
