/*
 * Renders Razor views to HTML strings outside a normal MVC action. GetView builds a synthetic
 * ActionContext around a fresh DefaultHttpContext that copies the current request's scheme, host,
 * path and query. It then looks the view up by the site's template path, then by the name as a
 * path, then by view-engine search. renderView builds a ViewContext writing into a StringWriter
 * and returns the text. RenderAsFragmentAsync wraps that HTML as a Blazor markup fragment, and
 * GetViewModelType reports the model type a Razor page declares.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using Elvavex.Sites;
using Elvavex.Web.Models;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;

namespace Elvavex.Web.Services
{
  public class ViewRenderService : IViewRenderService
  {
    private readonly IRazorViewEngine _razorViewEngine;
    private readonly ITempDataProvider _tempDataProvider;
    private readonly IServiceProvider _serviceProvider;
    private readonly IHttpContextAccessor contextAccessor;

    public ViewRenderService(IRazorViewEngine razorViewEngine,
        ITempDataProvider tempDataProvider,
        IServiceProvider serviceProvider,
      IHttpContextAccessor contextAccessor)

    {
      _razorViewEngine = razorViewEngine;
      _tempDataProvider = tempDataProvider;
      _serviceProvider = serviceProvider;
      this.contextAccessor = contextAccessor;
    }

    public Task<string> RenderToStringAsync(string siteName,string viewName, object model)
    {
      // A model that is already a Func<ViewContext, object> is used as a factory; any other value
      // is wrapped in one that returns it.
      if (model is Func<ViewContext, object>)
        return RenderToStringAsync(siteName,viewName, (Func<ViewContext, object>)model);
      else
        return RenderToStringAsync(siteName,viewName, ctx => model);
    }

    public async Task<string> RenderToStringAsync(string siteName, string viewName,
        Func<ViewContext, object> getModel)
    {
      ActionContext actionContext = null;
      var viewResult = GetView(siteName, viewName, ref actionContext);

      // Reached when none of GetView's three lookups found a view.
      if (viewResult.View == null)
      {
        throw new ArgumentNullException(nameof(viewName), $"{viewName} does not match any available view");
      }

      return await renderView(getModel, actionContext, viewResult);
    }

    private async Task<string> renderView(Func<ViewContext, object> getModel, ActionContext actionContext, ViewEngineResult viewResult)
    {
      using (var sw = new StringWriter())
      {
        var viewDictionary =
            new ViewDataDictionary(
                new EmptyModelMetadataProvider(),
                new ModelStateDictionary());

        var viewContext = new ViewContext(
            actionContext,
            viewResult.View,
            viewDictionary,
            new TempDataDictionary(
                actionContext.HttpContext,
                _tempDataProvider),
            sw,
            new HtmlHelperOptions()
        );
        // The model is computed after the ViewContext exists so a factory can read it, and must be
        // set before RenderAsync.
        viewDictionary.Model = getModel(viewContext);
        await viewResult.View.RenderAsync(viewContext);
        return sw.ToString();
      }
    }


    public virtual bool ViewExist(string siteName, string viewName)
    {
      ActionContext actionContext = null;
      var viewResult = GetView(siteName, viewName, ref actionContext);
      return viewResult.View != null;
    }
    /// <summary>
    /// Callers pass a null context and get back the one built here, which renderView then needs; a
    /// non-null context skips the build.
    /// </summary>
    public virtual ViewEngineResult GetView(string siteName, string viewName, ref ActionContext actionContext)
    {
      if (actionContext == null)
      {
        // RequestServices lets the rendered view resolve services from the application's provider.
        var httpContext = new DefaultHttpContext { RequestServices = _serviceProvider, };
        var ctx = contextAccessor.HttpContext;
        if (ctx != null)
        {
          httpContext.Request.SetPropertyValue("Scheme", ctx.Request.Scheme);
          httpContext.Request.SetPropertyValue("Host", ctx.Request.Host);
          httpContext.Request.SetPropertyValue("Path", ctx.Request.Path);
          httpContext.Request.SetPropertyValue("QueryString", ctx.Request.QueryString);
        }
        // The site name is exposed both as a route value and in HttpContext.Items.
        var routeData = new RouteValueDictionary(new { siteName = siteName });
        actionContext = new ActionContext(httpContext, new Microsoft.AspNetCore.Routing.RouteData(routeData), new ActionDescriptor());
        httpContext.Items.Add("siteName", siteName);
      }

      var site = new Site(siteName).AsActual();
      var templateView = new TemplateView(site, viewName).AsActual();

      ViewEngineResult viewResult = null;
      // Each later lookup runs only when the previous one produced no View; the template path wins
      // when the site has that template.
      if (templateView != null)
        viewResult = _razorViewEngine.GetView("", templateView.GetRelativeDataPath(), false);

      if (viewResult?.View == null)
        viewResult = _razorViewEngine.GetView("", viewName, false);

      if (viewResult?.View == null)
        viewResult = _razorViewEngine.FindView(actionContext, viewName, false);

      return viewResult;
    }
    public Type GetViewModelType(IView view)
    {
      var razorView = view as RazorView;
      if (razorView?.RazorPage == null) return null;

      var pageType = razorView.RazorPage.GetType();
      // Walks base types until RazorPage<TModel>. A page deriving from RazorPage<Product> yields
      // Product; a view that is not a RazorView, or has no such base, yields null.
      while (pageType != null)
      {
        if (pageType.IsGenericType && pageType.GetGenericTypeDefinition() == typeof(RazorPage<>))
        {
          break;
        }
        pageType = pageType.BaseType;
      }

      return pageType?.GenericTypeArguments[0];
    }

    public async Task<RenderFragment> RenderAsFragmentAsync<TModel>(TemplateView view, TModel model)
    {
      // A missing view gives an empty fragment here, whereas RenderToStringAsync throws.
      if (view == null) return b => { };
      ActionContext actionContext = null;
      var viewResult = GetView(view.SiteName, view.Name, ref actionContext);
      if (viewResult?.View == null) return b => { };

      var html = await renderView(c => model, actionContext, viewResult);

      // The rendered HTML is added as raw markup at sequence 0, without encoding.
      return b => { b.AddMarkupContent(0, html); };
    }
  }
}
