using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Models.Admin
{
    /// <summary>
    /// Button displayed on toolbar of admin page.
    /// </summary>
    public interface IAdminPageButton
    {
        /// <summary>
        /// Enabled and Visible are checked against the current page context, so a button can change
        /// with page state.
        /// </summary>
        Func<AdminPageContext, Task> Action { get; set; }
        Func<AdminPageContext, bool> Enabled { get; set; }
        object Icon { get; set; }
        string Title { get; set; }
        /// <summary>
        /// Sort order.
        /// </summary>
        int Order { get; set; }
        Func<AdminPageContext, bool> Visible { get; set; }

        RenderFragment<AdminPageContext> Render(object page, string key);  
    }
}
