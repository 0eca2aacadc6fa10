/*
 * Implements IRazorViewEngine by handing every page and view lookup, and all path resolution, to a
 * wrapped RazorViewEngine and returning its results unchanged. The constructor also stores a
 * layout persistence service and an HttpContextService alongside the base engine.
 */
using Elvavex.Models;
using Elvavex.Web.Components;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.StaticFiles;

namespace Elvavex.Web.Services
{
    public class ElvavexRazorViewEngine : IRazorViewEngine
    {
        //https://docs.microsoft.com/en-us/dotnet/api/microsoft.aspnetcore.mvc.razor.razorviewengine.getabsolutepath?view=aspnetcore-2.1

        RazorViewEngine baseEngine;

        private Elvavex.Persistency.IPersistableService<Web.Models.Layout> layoutService;

        private HttpContextService contextService;


        public ElvavexRazorViewEngine(RazorViewEngine baseEngine,
            Elvavex.Persistency.IPersistableService<Web.Models.Layout> layoutService,
            HttpContextService contextService
            )
        {
            this.baseEngine = baseEngine;
            this.layoutService = layoutService;
            this.contextService = contextService;

        }

        /// <summary>
        /// Both branches return the base result as is, so a page that is not found reaches the
        /// caller with a null Page and its SearchedLocations intact.
        /// </summary>
        public RazorPageResult FindPage(ActionContext context, string pageName)
        {
            RazorPageResult res = baseEngine.FindPage(context, pageName);
            if (res.Page == null)
            {
                return res;

            }
            else
                return res;

        }
        public ViewEngineResult FindView(ActionContext context, string viewName, bool isMainPage)
        {
            return baseEngine.FindView(context, viewName, isMainPage);
        }
        /// <summary>
        /// Resolving pagePath against executingFilePath is left entirely to the base engine, so
        /// relative paths follow standard Razor rules.
        /// </summary>
        public string GetAbsolutePath(string executingFilePath, string pagePath)
        {
            return baseEngine.GetAbsolutePath(executingFilePath, pagePath);

        }
        public RazorPageResult GetPage(string executingFilePath, string pagePath)
        {
            return baseEngine.GetPage(executingFilePath, pagePath);
        }
        /// <summary>
        /// isMainPage is passed through unchanged, so the base engine decides how the view is
        /// treated.
        /// </summary>
        public ViewEngineResult GetView(string executingFilePath, string viewPath, bool isMainPage)
        {
            return baseEngine.GetView(executingFilePath, viewPath, isMainPage);
        }

    }
}
