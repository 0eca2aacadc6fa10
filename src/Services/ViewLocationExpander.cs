/*
 * Steers Razor view lookup per site: for the site found on the current request, a stored layout
 * and a template view matching the requested view name are looked up, and their data paths are put
 * ahead of the default locations. GetRelativePath picks which record's path to use.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Mvc.Razor;

namespace Elvavex.Web.Services;

public class ViewLocationExpander : IViewLocationExpander
{
    public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
    {
        var LHttpContextService = Environment.GetService<HttpContextService>();
        var LSite = LHttpContextService.GetSiteFromContext(context.ActionContext.HttpContext);

        if (LSite != null)
        {
            Layout? LLayout = new Layout(LSite, context.ViewName).AsActual<Layout>(false);

            if (LLayout != null)
            {
                string? LPath = GetRelativePath(LLayout);
                // Union places the new path before the existing locations and drops any duplicate
                // of it.
                if (!string.IsNullOrEmpty(LPath)) 
                    viewLocations = new[] { LPath }.Union(viewLocations);
            }

            // Checked after the layout, so a matching template path is prepended in front of the
            // layout path and is tried first.
            TemplateView? LView = new TemplateView(LSite, context.ViewName).AsActual<TemplateView>(false);

            if (LView != null)
            {
                string? LPath = GetRelativePath(LView);
                if (!string.IsNullOrEmpty(LPath)) 
                    viewLocations = new[] { LPath }.Union(viewLocations);
            }
        }

        return viewLocations;
    }

    public string? GetRelativePath<T>(T sitePersistable) where T : SitePersistableBase, new()
    {
        // A non-localized item copied from another site uses the path of the origin site's record
        // only if that record is localized; otherwise null is returned and no location is added.
        if (!sitePersistable.IsLocalized && !string.IsNullOrEmpty(sitePersistable.OriginalSite))
        {
            //Views do not know about localization
            T LParent = new T() { SiteName = sitePersistable.OriginalSite, UUID = sitePersistable.UUID };
            T? LParentLocalized = LParent.AsActual<T>(false);

            if (LParentLocalized != null && LParentLocalized.IsLocalized) 
                return LParentLocalized.GetRelativeDataPath();

            return null;
        }

        // Local or localized items use their own data path.
        return sitePersistable.GetRelativeDataPath();
    }

    // The site enters the cache key, so locations expanded for one site are not reused for another.
    public void PopulateValues(ViewLocationExpanderContext context) { context.Values["site"] = Environment.GetService<HttpContextService>().GetSiteFromContext(context.ActionContext.HttpContext)?.FullName; }
}
