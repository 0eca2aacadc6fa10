/*
 * Admin page that renders a button by key as a context-bound fragment.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Models.Admin;

public interface IGridAdminPage
{
    public RenderFragment<AdminPageContext> RenderButton(string key, IAdminPageButton button);
}    
