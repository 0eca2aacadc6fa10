using Elvavex.Web.Models.Admin;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components.Admin
{
    /// <summary>
    /// Base of the admin pages that IAdminPageService.Body hosts; GetHead gives the page head the
    /// admin layout shows.
    /// </summary>
    public abstract class AdminPageBase : ComponentBase
    {
        [Parameter]
        public AdminPageContext PageContext { get; set; }

        /// <summary>
        /// The URL segments after the page key.
        /// </summary>
        [Parameter]
        public string[] RequestParameters { get; set; }

        /// <summary>
        /// The page title.
        /// </summary>
        public virtual RenderFragment GetHead() => builder =>
        {
            builder.OpenElement(0, "h1");
            builder.AddAttribute(1, "class", "admin-page-title");
            builder.AddContent(2, PageContext?.PageTitle);
            builder.CloseElement();
        };
    }
}
