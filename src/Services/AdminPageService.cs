/*
 * Provides the admin layout's page hooks. GetPageService looks up a page implementation by key in
 * the keyed factory and may return null. The virtual head, body-start and scripts hooks return
 * empty HTML, and the language is cs-CZ until a subclass overrides them.
 */
using Elvavex.Common;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Elvavex.Web.Services;

public class AdminPageService
{
    KeyDependencyFactory<IAdminPageService, string> pageServices;

    public AdminPageService(KeyDependencyFactory<IAdminPageService,string> pageServices)
    {
        this.pageServices = pageServices;
    }

    public IAdminPageService? GetPageService(string key) => pageServices.GetKeyService(key);

    public virtual Task<IHtmlContent?> HtmlHead(IHtmlHelper htmlHelper) => Task.FromResult<IHtmlContent?>(new HtmlString(""));

    public virtual Task<IHtmlContent?> HtmlBodyStart(IHtmlHelper htmlHelper) => Task.FromResult<IHtmlContent?>(new HtmlString(""));

    public virtual Task<IHtmlContent?> HtmlScripts(IHtmlHelper htmlHelper) => Task.FromResult<IHtmlContent?>(new HtmlString(""));
    public virtual string GetLang() => "cs-CZ";

    /// <summary>
    /// Static, so every instance and caller shares this one list for the life of the process.
    /// </summary>
    public static List<Assembly> AditionalRouterAssemblies = new List<Assembly>();
}
