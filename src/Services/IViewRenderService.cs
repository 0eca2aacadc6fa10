/*
 * Renders a named view of a site to a string, checks that such a view exists, and renders a
 * template view with a model into a fragment.
 */
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public interface IViewRenderService
    {
        Task<string> RenderToStringAsync(string siteName, string viewName, object model);
        bool ViewExist(string siteName, string viewName);
        Task<RenderFragment> RenderAsFragmentAsync<TModel>(TemplateView view, TModel model);
    }
}
