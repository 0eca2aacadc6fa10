/*
 * Keyed admin page service holding the page context, head and body fragments, and an array of
 * request parameters.
 */
using Elvavex.Common;

namespace Elvavex.Web.Services;

public interface IAdminPageService : IKeyService<string>
{
    Elvavex.Web.Models.Admin.AdminPageContext PageContext { get; set; }

    public Microsoft.AspNetCore.Components.RenderFragment Head { get; set; } 

    public Microsoft.AspNetCore.Components.RenderFragment Body { get; set; } 

    public string[] RequestParameters { get; set; } 
}
