/*
 * Builds the HTML that front pages put in their head and body: the title, description, canonical
 * and meta tags with Schema.org JSON-LD, the stylesheet and script links, body classes, and
 * helpers for theme, page and absolute URLs, labels and HTML blocks. Three change-notifying
 * holders carry the SEO, style and script models. Setters read the current value or a new one,
 * change it, and store it back with SetValueAsync. The Render methods first add site, theme and
 * registered entries, then return DelayedContent whose callback reads the holder again, so it
 * writes whatever value is stored when it runs. The static registries DefaultScripts,
 * SeoModelModifiers and moduleStyles are shared by every instance.
 */
using Elvavex.Authentication;
using Elvavex.Config;
using Elvavex.Enums;
using Elvavex.Environments;
using Elvavex.Helpers;
using Elvavex.Linq;
using Elvavex.Microdata;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Server;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Http.Extensions;
using Elvavex.Web.Services.Mvc;

namespace Elvavex.Web.Services
{
    public class FrontHtmlService
    {
        /// <summary>
        /// Holder of the SEO model that RenderSeoAsync, SetSeoAsync, SetSeoForModel and
        /// SetCanonicalUrl read, change and store back; the head render callback reads it once more
        /// when it writes.
        /// </summary>
        private INotifyChangeService<Elvavex.Web.Models.Mvc.FrontSeo> frontSeo;
        private INotifyChangeService<Elvavex.Web.Models.Mvc.FrontStyles> frontStyles;
        private INotifyChangeService<Elvavex.Web.Models.Mvc.FrontScripts> frontScripts;
        /// <summary>
        /// Writes a list of style links for a site and link location; RenderStylesAsync hands it
        /// the stored links inside its callback.
        /// </summary>
        private CssBundlingService cssBundlingService;
        private JsBundlingService jsBundlingService;
        private EditableService editableService;
        private IStateManager stateManager;
        public HttpContextService HttpContextService { get; private set; }
        public IElvavexAuthService AuthService { get; private set; }
        public FrontRequestInfoService FrontRequestInfoService { get; private set; }
        /// <summary>
        /// Static registry shared by all instances: each RenderScriptsAsync call invokes every
        /// entry with this service and the scripts model before storing it; the keys only tell
        /// entries apart.
        /// </summary>
        public static Dictionary<string, Action<FrontHtmlService, FrontScripts>> DefaultScripts = new Dictionary<string, Action<FrontHtmlService, FrontScripts>>();
        /// <summary>
        /// Static registry run by SetSeoForModel after the typed ISeoModelService; every entry gets
        /// the setType and runs even when the Seo flag is absent, so entries must check the flags
        /// themselves.
        /// </summary>
        public static Dictionary<string, Func<FrontHtmlService, FrontSeo, object, Site, IModuleConfig, SeoSetType, Task>> SeoModelModifiers = new Dictionary<string, Func<FrontHtmlService, FrontSeo, object, Site, IModuleConfig, SeoSetType, Task>>();

        /// <summary>
        /// Lowercased scoped-CSS bundle paths, one per assembly passed to AddModuleStyle; every
        /// RenderStylesAsync call adds all of them without bundling.
        /// </summary>
        protected static List<string> moduleStyles { get; } = new List<string>();

        public FrontHtmlService(INotifyChangeService<FrontSeo> seoService,
            HttpContextService httpContextService,
            CssBundlingService cssBundlingService,
            JsBundlingService jsBundlingService,
            INotifyChangeService<FrontScripts> frontScripts,
            INotifyChangeService<FrontStyles> frontStyles,
            IElvavexAuthService authService,
            FrontRequestInfoService frontRequestInfoService,
            IStateManager stateManager,
            EditableService editableService)
        {
            this.frontSeo = seoService;
            this.HttpContextService = httpContextService;
            this.cssBundlingService = cssBundlingService;
            this.jsBundlingService = jsBundlingService;
            this.frontScripts = frontScripts;
            this.frontStyles = frontStyles;
            this.AuthService = authService;
            this.FrontRequestInfoService = frontRequestInfoService;
            this.stateManager = stateManager;
            this.editableService = editableService;
        }

        /// <summary>
        /// Sysadmin takes precedence over admin, so at most one of " sysadmin-logged" and "
        /// admin-logged" appears; for an anonymous visitor both trailing slots are empty and the
        /// string ends with a space.
        /// </summary>
        public virtual Task<MarkupString> GetBodyClass()
        {
            var page = this.FrontRequestInfoService.GetPage();
            var site = this.FrontRequestInfoService.GetSite();
            var result = @"page-{0} {1} site-{2}{3} {4}".FormatWith(
                page?.FullName?.FormatAsClassname().ToLower(),
                page?.PageType.ToString().FormatAsClassname().ToLower(),
                site?.Name?.FormatAsClassname().ToLower(),
                this.AuthService.IsLogged() ? " user-logged" : "",
                this.AuthService.IsSysadmin() ? " sysadmin-logged" : (this.AuthService.IsAdmin() ? " admin-logged" : ""));
            return Task.FromResult((MarkupString)result);
        }

        /// <summary>
        /// Copies page metadata into the SEO model: the title is filled only when the model has
        /// none, while author, canonical, description and keywords overwrite it whenever the meta
        /// value is non-empty; custom entries are appended through AddMeta.
        /// </summary>
        protected virtual void setSeo(FrontSeo seo, HtmlMeta meta)
        {
            if (meta == null) return;
            if (!String.IsNullOrEmpty(meta.HtmlTitle) && String.IsNullOrEmpty(seo.HtmlTitle)) seo.HtmlTitle = meta.HtmlTitle;
            if (!String.IsNullOrEmpty(meta.Author)) seo.Author = meta.Author;
            if (!String.IsNullOrEmpty(meta.Canonical)) seo.Canonical = meta.Canonical;
            if (!String.IsNullOrEmpty(meta.Description)) seo.HtmlDescription = meta.Description;
            if (!String.IsNullOrEmpty(meta.Keywords)) seo.Keywords = meta.Keywords;
            if (meta.Customs != null)
            {
                foreach (var it in meta.Customs)
                    seo.AddMeta(it.Key, it.Value);
            }
        }
        /// <summary>
        /// Appends the suffix rather than a prefix, and only when the title does not already end
        /// with it, ignoring case; e.g. "Contact" with suffix " - Site" becomes "Contact - Site",
        /// while "Contact - SITE" stays as is. HTML is then stripped and the result cut to
        /// lengthLimit.
        /// </summary>
        public string GetHtmlTitleWithPrefix(FrontSeo seo, int lengthLimit = 64)
        {
            if (String.IsNullOrEmpty(seo.GetHtmlTitle())) return "";
            var title = seo.GetHtmlTitle();
            if (!String.IsNullOrEmpty(seo.TitleSuffix) && !title.ToLower().EndsWith(seo.TitleSuffix.ToLower()))
                title += seo.TitleSuffix;
            return StringHelper.RemoveHtml(title).LimitLength(lengthLimit);
        }
        public FrontSeo GetSeo() => frontSeo.Value;
        /// <summary>
        /// Fills the SEO model from the defaults callback, the current page and the model
        /// modifiers, then returns content that writes the head tags and, optionally, the initial
        /// loader script.
        /// </summary>
        public async Task<IHtmlContent> RenderSeoAsync(
            Action<FrontSeo> defaultSeoSettings = null, 
            bool renderInitialScripts = true)
        {
            var seo = frontSeo.Value ?? new FrontSeo();
            // Taken before the defaults run, so a title set by the defaults callback is replaced
            // by the page title, while a title set earlier by other code is kept.
            var titleBeforeDefault = seo.GetHtmlTitle();

            defaultSeoSettings?.Invoke(seo);

            var site = this.HttpContextService.GetSite();
            var page = this.HttpContextService.GetCurrentPage();

            if (page != null)
            {
                SetPageSeo(seo, titleBeforeDefault, page, site);
            }
            // Stored before SetSeoForModel because that method reads the holder afresh; when the
            // holder was empty, skipping this would drop every change made above.
            await frontSeo.SetValueAsync(seo);

            // Runs the ISeoModelService for Page and all SeoModelModifiers with every flag set.
            if (page != null)
                await SetSeoForModel(page, site, null, SeoSetType.All);

            return new DelayedContent((tw, he) =>
            {
                // Read from the holder again instead of the local seo, so changes stored after
                // this method returned still appear if they land before the callback runs.
                var seo = frontSeo.Value;
                if (!string.IsNullOrEmpty(seo.GetHtmlTitle()))
                    tw.WriteLine("<title>" + GetHtmlTitleWithPrefix(seo) + "</title>");
                if (!string.IsNullOrEmpty(seo.GetHtmlDescription()))
                    tw.WriteLine("<meta name=\"description\" content=\"" + StringHelper.RemoveHtml(seo.GetHtmlDescription()).LimitLength(155) + "\" />");
                if (!string.IsNullOrEmpty(seo.GetKeywords()))
                    tw.WriteLine("<meta name=\"keywords\" content=\"" + StringHelper.RemoveHtml(seo.GetKeywords()) + "\" />");
                if (!string.IsNullOrEmpty(seo.GetCanonical()))
                    tw.WriteLine("<link rel=\"canonical\" href=\"" + seo.GetCanonical() + "\" />");
                // Only enabled tags are written; each supplies its own tag name and the names of
                // its key and value attributes, so one list covers both name= and property= style
                // tags.
                foreach (var meta in seo.GetMetaTags().Where(it => it.Enabled))
                {
                    tw.WriteLine($"<{meta.TagName} {meta.KeyAttribute}=\"{meta.Key}\" {meta.ValueAttribute}=\"{StringHelper.RemoveHtml(meta.Value)}\" />");
                }

                if (!String.IsNullOrEmpty(seo.GetCustomHead()))
                {
                    tw.WriteLine(seo.GetCustomHead());
                }

                if (renderInitialScripts)
                {
                    tw.WriteLine(GetInitialScript());
                }

                // Render microdata with Schema.org
                if (seo.Microdata.Any())
                {
                    tw.WriteLine(@"<script type=""application/ld+json"">");

                    var itemOptions = new JsonSerializerOptions()
                    {
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                    };
                    itemOptions.Converters.Add(new RawJsonMicrodataConverter());
                    // Each item is serialized by its runtime type, so properties of derived
                    // microdata types are kept, with null properties left out and the raw-JSON
                    // converter applied; the items then go into one @graph array under a single
                    // @context object.
                    var graphItems = seo.Microdata
                            .Select(item => JsonSerializer.SerializeToElement(item, item.GetType(), itemOptions))
                            .Select(json => JsonSerializer.Deserialize<JsonElement>(json))
                            .ToList();

                    var wrapper = new Dictionary<string, object>
                    {
                        { "@context", "https://schema.org" },
                        { "@graph", graphItems }
                    };
                    var options = new JsonSerializerOptions { WriteIndented = true };
                    tw.WriteLine(JsonSerializer.Serialize(wrapper, options));
                    
                    tw.WriteLine("</script>");
                }

            });

        }

        /// <summary>
        /// The page's HtmlMeta title wins over PageTitle, and it is set only when no title existed
        /// before the defaults ran; setSeo then cannot replace it because the model already has a
        /// title.
        /// </summary>
        public virtual void SetPageSeo(FrontSeo seo, string titleBeforeDefault, Page page, Site site)
        {
            var pageTitle = string.IsNullOrEmpty(page.HtmlMeta?.HtmlTitle) ? page.PageTitle : page.HtmlMeta.HtmlTitle;
            if (string.IsNullOrEmpty(titleBeforeDefault) && !String.IsNullOrEmpty(pageTitle))
                seo.HtmlTitle = pageTitle;
            setSeo(seo, page.HtmlMeta);
            // A computed canonical is used only when neither earlier code nor the page's HtmlMeta
            // supplied one.
            if (String.IsNullOrEmpty(seo.Canonical))
                seo.Canonical = GetCanonicalUrl(page, site, this.HttpContextService.GetContext().GetRouteData());
            // SeoContent and SetterModel are filled only when empty, so values placed by earlier
            // code win.
            seo.SeoContent ??= Seo.Get(page, this.FrontRequestInfoService);
            seo.SetterModel ??= page;
        }

        /// <summary>
        /// Initial loading queue
        /// </summary>
        public string GetInitialScript() => $@"<script>var app={{queue:[],tagCreated:!1,load:function(n,t,i){{var r={{}};r.callback=t;r.id=n;r.dependency=i;r.processed=!1;app.queue.push(r)}}}};</script>";

        /// <summary>
        /// Runs the callback on the stored model, or on a new one when none exists, and stores the
        /// result only after the callback finishes.
        /// </summary>
        public async Task SetSeoAsync(Func<FrontSeo, System.Threading.Tasks.Task> updateSeoTask)
        {
            var seo = frontSeo.Value ?? new FrontSeo();
            await updateSeoTask(seo);
            await frontSeo.SetValueAsync(seo);
        }

        /// <summary>
        /// The service is resolved for the static type T, not the model's runtime type;
        /// RenderSeoAsync passes a Page, so ISeoModelService&lt;Page&gt; is used.
        /// </summary>
        public async Task SetSeoForModel<T>(T model, Site site, IModuleConfig moduleConfig, SeoSetType setType)
        {
            var seoService = Environment.GetService<ISeoModelService<T>>(scoped: false);
            var seo = frontSeo.Value ?? new FrontSeo();

            if (setType.HasFlag(SeoSetType.Seo))
                seoService.SetSeo(this, seo, model);

            foreach (var kvp in SeoModelModifiers)
            {
                await kvp.Value(this, seo, model, site, moduleConfig, setType);
            }
            await frontSeo.SetValueAsync(seo);
        }

        /// <summary>
        /// E.g. an assembly named "My.Module" gives "/_content/my.module/my.module.bundle.scp.css";
        /// the lock and Contains check keep concurrent registrations of one assembly to a single
        /// entry.
        /// </summary>
        public static void AddModuleStyle(Assembly assembly)
        {
            var moduleName = assembly.GetName().Name;
            var path = $"/_content/{moduleName}/{moduleName}.bundle.scp.css".ToLower();
            lock (moduleStyles)
            {
                if (!moduleStyles.Contains(path))
                    moduleStyles.Add(path);
            }
        }
        /// <summary>
        /// Adds theme, module and front styles, plus admin styles for admins, to the stored model,
        /// then returns content that writes the style links and, optionally, the head scripts.
        /// </summary>
        public async Task<IHtmlContent> RenderStylesAsync(
            bool renderAdmin = true,
            bool renderHeadScripts = true)
        {
            var styles = frontStyles?.Value ?? new FrontStyles();
            var site = this.HttpContextService.GetSite();

            if(site != null)
            {
                // A site without a theme name uses the theme named "default"; if no such theme
                // exists, no theme styles are added.
                var theme = new Theme(site, site.Theme ?? "default").AsActual();
                if(theme != null)
                {
                    foreach (var css in theme.GetStyles())
                        styles.Add(css.RelativePath);
                }
            }

            // Module bundles are added with bundling off, after the theme styles and before the
            // front stylesheet.
            foreach (var ms in moduleStyles.Where(it => !String.IsNullOrWhiteSpace(it)).Select(it => it.ToLower()).Distinct())
                styles.Add(ms, false);
            styles.Add("/_content/Elvavex.BlazorAdmin/css/elvavex-front.css");

            // The admin stylesheets are added only when renderAdmin is true and the user is an
            // admin, all without bundling.
            if (renderAdmin && AuthService.IsAdmin())
            {
                styles.Add("/_content/Blazorise/blazorise.css", false);
                styles.Add("/_content/Blazorise.Bootstrap/blazorise.bootstrap.css", false);
                styles.Add("https://use.fontawesome.com/releases/v5.12.0/css/all.css", false);
                styles.Add("/_content/Elvavex.BlazorAdmin/css/elvavex-front-admin.css", false);
            }

            await frontStyles.SetValueAsync(styles);

            return new DelayedContent((tw, eh) =>
            {
                var links = frontStyles.Value.Links;
                this.cssBundlingService.Render(tw, links, site, FrontLinkLocation.Head);

                // Writes only the scripts whose location is Head; body scripts come from
                // RenderScriptsAsync.
                if (renderHeadScripts)
                {
                    var scripts = frontScripts.Value;
                    this.jsBundlingService.Render(tw, scripts.Links, site, FrontLinkLocation.Head);
                }

            });
        }

        /// <summary>
        /// The duplicate check ignores case, so a URL differing only in case is not added again,
        /// and nothing is stored when the URL is already present.
        /// </summary>
        public async Task AddStyle(string url, bool allowBundle = true)
        {
            var styles = frontStyles?.Value ?? new FrontStyles();
            if (!styles.Links.Any(it => it.Url.ToLower() == url.ToLower()))
            {
                styles.Add(url, allowBundle);
                await frontStyles.SetValueAsync(styles);
            }
        }


        /// <summary>
        /// Adds site scripts and every DefaultScripts entry to the stored model, then returns
        /// content that writes the scripts for the given location; the body location also gets the
        /// front state, the Blazor loader and persisted component state.
        /// </summary>
        public async Task<IHtmlContent> RenderScriptsAsync(IHtmlHelper html, FrontLinkLocation location = FrontLinkLocation.Body)
        {
            var scripts = frontScripts?.Value ?? new FrontScripts();
            var site = this.HttpContextService.GetSite();

            if (site != null)
            {
                foreach (var script in site.GetScripts())
                    scripts.Add(script);
            }
            foreach (var kvp in DefaultScripts)
            {
                kvp.Value(this, scripts);
            }
            await frontScripts.SetValueAsync(scripts);

            var frontState = this.FrontRequestInfoService.GetState();

            // Debug markup is awaited now and written later by the callback; it stays null unless
            // debugging is on and a debug service exists.
            IHtmlContent debug = DebugHelper.IsEnabled && DebugHelper.DebugService != null ? (IHtmlContent)await DebugHelper.DebugService.RenderScripts(html) : null;

            TagHelperOutput persistTagOutput = null;
            // The persist-component-state tag helper runs here because its ProcessAsync is
            // asynchronous while the render callback below is synchronous and can only write the
            // captured output.
            if(html != null && location == FrontLinkLocation.Body)
            {
                var persistTagHelper = new PersistComponentStateTagHelper()
                {
                    ViewContext = html.ViewContext
                };
                // A context with no attributes, an empty items dictionary and a fixed unique id;
                // the output's child-content delegate returns empty content because the tag has no
                // body.
                var persistTagCtx = new TagHelperContext("persist-component-state",
                    new TagHelperAttributeList(Enumerable.Empty<TagHelperAttribute>()),
                    new Dictionary<object, object>(), "PCS_context");
                persistTagOutput = new TagHelperOutput("persist-component-state",
                    new TagHelperAttributeList(),
                    (cached, encoder) => Task.FromResult((TagHelperContent)new DefaultTagHelperContent()));
                await persistTagHelper.ProcessAsync(persistTagCtx, persistTagOutput);

            }

            return new DelayedContent((tw, eh) =>
            {
                var scripts = frontScripts.Value;
                this.jsBundlingService.Render(tw, scripts.Links, site, location);
                // Everything below is written only for the body location.
                if(location == FrontLinkLocation.Body)
                {
                    var webConfig = new WebSystemConfig().AsActual();
                    // The error-reporting script is written only when a DSN is configured and the
                    // environment is Live.
                    if (!string.IsNullOrEmpty(webConfig.SentryDsn) && Environment.Current.EnvironmentType == EnvironmentType.Live)
                    {
                        var projectAssembly = Assembly.GetEntryAssembly().GetName().Name;
                        tw.WriteLine(@"<script src=""https://browser.sentry-cdn.com/5.5.0/bundle.min.js""></script >");
                        tw.WriteLine($"<script>window.addEventListener('load', (event) => {{ if (typeof(Sentry) !== 'undefined') {{ Sentry.init({{ dsn: '{webConfig.SentryDsn}' }});Sentry.setTag('ProjectAssembly', '{projectAssembly}'); }}  }});</script >");
                    }
                    // Embeds the front request state as JSON so client code can read it through
                    // window.frontRequest.load().
                    tw.WriteLine("<script>window.frontRequest = { cache: " + JsonSerializer.Serialize(frontState) + ", load: () => window.frontRequest.cache };</script>");

                    // For admins with RenderAdmin set, the Blazor loader is written with autostart
                    // off; otherwise it is written only when FrontBlazor is set, and with
                    // autostart off only if BlazorStart holds startup code, which runs in an
                    // immediately invoked function.
                    if (scripts.RenderAdmin && AuthService.IsAdmin())
                    {
                        // render the admin blazor app only on client which require it - otherwise it would interrupt navigation cache with every OnNavigateAsync run;
                        tw.WriteLine(@"<script autostart=""false"" src=""/_framework/blazor.server.js""></script>");
                    }
                    else
                    {
                        if (scripts?.FrontBlazor ?? false)
                        {
                            if (!string.IsNullOrEmpty(scripts?.BlazorStart))
                            {
                                tw.WriteLine(@"<script autostart=""false"" src=""/_framework/blazor.server.js""></script>");
                                tw.WriteLine(@"<script>(() => { " + scripts.BlazorStart + " })();</script>");
                            }
                            else
                                tw.WriteLine(@"<script src=""/_framework/blazor.server.js""></script>");
                        }
                    }
                    // Empty when no HTML helper was passed, since the tag helper ran only with
                    // one.
                    tw.Write(persistTagOutput?.Content.GetContent());
                    debug?.WriteTo(tw, eh);
                }
            });
        }

        public Task SetFrontBlazor(bool value = true)
        {
            // Stores the flag that RenderScriptsAsync checks before it writes the front Blazor
            // loader.
            var scripts = frontScripts.Value ?? new FrontScripts();
            scripts.FrontBlazor = value;
            return frontScripts.SetValueAsync(scripts);
        }

        /// <summary>
        /// Adds script to the body section of the page.
        /// </summary>
        /// <param name="attributes">If null is passed, default attributes will be "defer=defer, async=true".</param>
        public async Task AddScript(string url, Dictionary<string, string> attributes = null, bool allowBundle = true)
        {
            var scripts = frontScripts.Value ?? new FrontScripts();
            // The duplicate check ignores case; when the URL is already present, the first
            // registration's attributes and bundling flag stay.
            if (!scripts.Links.Any(it => it.Url.ToLower() == url.ToLower()))
            {
                scripts.Add(url, attributes, allowBundle);
                await frontScripts.SetValueAsync(scripts);
            }
        }

        /// <summary>
        /// E.g. theme directory "/themes/blue" and path "/img/logo.png" give
        /// "/themes/blue/img/logo.png"; without a site or theme the path passes through. Unlike
        /// RenderStylesAsync, a null site.Theme is passed as is, with no "default" fallback. Both
        /// return forms are lowercased.
        /// </summary>
        public string ThemeFileUrl(string path, bool returnAbsolute = false, Site site = null)
        {
            if (site == null) site = this.HttpContextService.GetSite();

            if(site != null)
            {
                var theme = new Theme(site, site.Theme).AsActual();
                if (theme != null)
                    path = theme.GetRelativeDirectory() + "/" + path.TrimStart('/');
            }
            return returnAbsolute ? this.AbsoluteUrl(path) : path.ToLower();
        }

        public string AbsoluteUrl(string path)
        {
            // Already absolute (http or https) input comes back unchanged.
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return path;
            var context = this.HttpContextService.GetContext();
            if (context == null) throw new Exception("HttpContext cannot be resolved.");
            return $"{context.Request.Scheme}://{context.Request.Host}/{path?.TrimStart('/') ?? ""}".ToLower();
        }

        /// <param name="parameters">By default, current parameters are passed to new page. If null should than specified, null should be passed directly, otherwise null will be treated as value not specified.</param>
        public string GetPageUrl(Page page, Site site = null, object parameters = null)
        {
            if (site == null) site = this.HttpContextService.GetSite();
            // A null parameters argument means "use the current route values"; a null page returns
            // null.
            if (parameters == null) parameters = this.HttpContextService.GetCurrentRouteAllValues();
            return page != null ? Elvavex.Web.Helpers.PageHelper.GetPageUrl(page, site, parameters) : null;
        }

        /// <summary>
        /// Resolves the page by full name in the given site and throws when it does not exist.
        /// </summary>
        public virtual string GetPageUrl(string pageFullName, Site site, object parameters = null)
        {
            var page = new Page(site, pageFullName).AsActual();
            if (page == null) throw new Exception("Page " + pageFullName + " not found in site: " + site?.FullName);
            return GetPageUrl(page, site, parameters);
        }

        public string GetAbsolutePageUrl(Page page, Site site = null, object parameters = null)
        {
            return this.AbsoluteUrl(GetPageUrl(page, site, parameters));
        }

        /// <summary>
        /// Throws when no control is registered under controlType.
        /// </summary>
        public virtual RenderFragment CustomControl(string controlType, object parameters)
        {
            var customControl = editableService.GetCustomControl(controlType);
            if (customControl == null) throw new Exception("Cannot find registered control '" + controlType + "'");
            // The parameters are the control's target, as EditableService.Label passes its label.
            return customControl.Render(null, null, new EditableContext(parameters), null);
        }

        /// <summary>
        /// Creates and saves the label with defaultValue when it does not exist yet; the value is
        /// returned as markup without encoding.
        /// </summary>
        public MarkupString GetLabel(string siteName, string code, string defaultValue = null, string category = null)
        {
            var label = CheckLabel(siteName, code, defaultValue, category);
            return new MarkupString(label.Value);
        }

        public MarkupString GetLabelWithFormat(string siteName, string code, string defaultValue, string category, params object[] pars)
        {
            var label = CheckLabel(siteName, code, defaultValue, category);
            return new MarkupString(label.Value.FormatWith(pars));
        }

        /// <summary>
        /// A null site name means the "base" site; when only a dummy comes back, it is saved, so
        /// the first lookup of a code stores its default value.
        /// </summary>
        public Label CheckLabel(string siteName, string code, string defaultValue, string category = null)
        {
            var newLabel = new Label(new Site(siteName ?? "base"), category, code, defaultValue);
            var label = newLabel.AsActualOrCreate();
            if (label.IsDummy) label.Save();
            return label;
        }

        public HtmlBlock CheckHtmlBlock(string siteName, string code, string defaultValue)
        {
            // A null site name means the "base" site.
            var newHtmlBlock = new HtmlBlock(new Site(siteName ?? "base"), code);
            // The block is saved with the default body only when none exists; an existing block is
            // returned as stored.
            var htmlBlock = newHtmlBlock.AsActual();
            if (htmlBlock == null)
            {
                newHtmlBlock.Body = defaultValue;
                newHtmlBlock.Save();
            }
            return htmlBlock ?? newHtmlBlock;
        }


        /// <summary>
        /// Need to be directly showed in page as variable, because it replaces even variable in child pages (no inheritance).
        /// </summary>
        public Task SetCanonicalUrl(string url)
        {
            // Set before RenderSeoAsync, this value is kept over the computed page canonical, but
            // a non-empty Canonical in the page's HtmlMeta still replaces it.
            var seo = frontSeo.Value ?? new FrontSeo();
            seo.Canonical = url;
            return frontSeo.SetValueAsync(seo);
        }

        public virtual Task SetCanonical(Page page, Site site, Microsoft.AspNetCore.Routing.RouteData routeData)
        {
            var url = GetCanonicalUrl(page, site, routeData);
            return SetCanonicalUrl(url);
        }
        public virtual string GetCanonicalUrl(Page page, Site site, Microsoft.AspNetCore.Routing.RouteData routeData)
        {
            var relativeUrl = PageHelper.GetPageUrl(page, site, routeData);
            return GetSiteBaseUrl(site).TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
        }
        public virtual string GetSiteBaseUrl(Site site, bool useSsl = true, int? port = null)
        {
            var domain = site.Domains?.FirstOrDefault(it => it.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) 
                ?? site.Domains?.FirstOrDefault();
            var url = (useSsl ? "https://" : "http://") + domain;
            if (port.HasValue)
            {
                url += ":" + port.Value;
            }
            return url.Trim();
        }
    }
}
