/*
 * Registers the CMS web layer's services in dependency injection and then wires its request
 * pipeline. AddElvavexWeb stores the caller's options in a static field and calls
 * RegisterWebServices and AddImageService. It also sets up session, data protection, JSON type
 * resolution, the Razor view engine, editors, default front-end scripts and a page SEO modifier,
 * while AddElvavexIdentity adds account storage and cookie paths. UseElvavexWeb and UseElvavexCms
 * later read the static options, session connection string and file provider, so AddElvavexWeb
 * must run before them. UseElvavexWeb prepares session storage, status-code re-execution and
 * background tasks. UseElvavexCms serves static files, sets up logging and seeds accounts.
 */
using BlazorJavascriptIsolationExtensions;
using Elvavex.Authentication;
using Elvavex.Common;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Microdata;
using Elvavex.Persistency;
using Elvavex.Serialization;
using Elvavex.Services;
using Elvavex.Services.CodeGenerator;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Authentication;
using Elvavex.Web.Config;
using Elvavex.Web.Error;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using Elvavex.Web.Routing;
using Elvavex.Web.Services;
using Elvavex.Web.Services.Background;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.Web.Services.Editable;
using Elvavex.Web.Services.Mvc;
using Elvavex.Web.Services.Sitemap;
using Elvavex.Web.Services.State;
using EventAggregator.Blazor;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.SqlServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Sentry;
using Sentry.Extensions.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace Elvavex.Helpers
{
    /// <summary>
    /// Static holder for the registration and pipeline extension methods. Its three static fields
    /// carry state from the service-registration phase into the pipeline phase.
    /// </summary>
    public static class CoreWebHelper
    {
        /// <summary>
        /// Set by AddElvavexWeb only outside the testing environment, and read by UseElvavexCms as
        /// both the static file source and the content type provider, so it stays null in tests.
        /// </summary>
        internal static ElvavexFileProvider fileProvider;
        /// <summary>
        /// The options passed to AddElvavexWeb, kept for the Use methods. A later call to
        /// AddElvavexWeb replaces them for the whole process.
        /// </summary>
        internal static ElvavexWebOptions options;

        /// <summary>
        /// Filled by UseElvavexWeb when SQL session storage is enabled, and read lazily by the SQL
        /// cache options lambda registered in AddElvavexWeb.
        /// </summary>
        internal static string sessionConnectionString;

        /// <summary>
        /// Inspects the registrations already in the collection, so it only reports true when
        /// called after AddElvavexIdentity has run.
        /// </summary>
        public static bool IsDefaultIdentity(this IServiceCollection services)
        {
            // Default identity is detected by whether AccountDbContext was registered as an
            // implementation. That only happens in AddElvavexIdentity outside testing.
            return services.Any(it => it.ImplementationType == typeof(AccountDbContext));
        }

        /// <summary>
        /// Registers the services shared by the web layer. At its end it builds a temporary
        /// provider to register schema upgrades, so IDatabaseHelper must already be in the
        /// collection when this runs.
        /// </summary>
        public static void RegisterWebServices(IServiceCollection services)
        {
            services.AddTransient<IPersistableService<Layout>, FilePersistableServiceBase<Layout>>();
            // PageManager is registered for two service types as transient, so each resolution of
            // either type produces a separate instance.
            services.AddTransient<IPersistableService<Page>, PageManager>();
            services.AddTransient<IPageManager, PageManager>();
            services.AddTransient<ReportService>();
            services.AddTransient<IPersistableService<Theme>, FilePersistableServiceBase<Theme>>();
            services.AddTransient<IPersistableService<TemplateView>, FilePersistableServiceBase<TemplateView>>();
            services.AddTransient<IPersistableService<MailConfig>, FilePersistableServiceBase<MailConfig>>();
            // ReportService is available both as itself and as the persistence service for
            // ReportConfig, each resolution creating a new instance.
            services.AddTransient<IPersistableService<ReportConfig>, ReportService>();

            services.AddTransient<SidebarService>();
            // Scoped, so one NavigationService instance is shared within each DI scope.
            services.AddScoped<NavigationService>();

            services.AddTransient<ComponentContentService>();

            services.AddTransient<BackupService>();

            services.AddTransient<PageService>();

            services.AddTransient<LibreTranslateService>();
            // Registered both as the concrete class and behind ITranslateService, so consumers can
            // ask for either.
            services.AddTransient<ITranslateService, LibreTranslateService>();

            #region Content

            // Gives Seo the standard content registration, meaning the concrete type, ContentBase,
            // repository persistence and the generic ContentEditable.
            services.AddContentWithDefaults<Seo>();

            services.AddTransient<IEditable<FrontSeo>, Elvavex.Web.Models.Editable.FrontSeoEditable>();

            #endregion

            // The SEO description for an HTML block is its body with HTML stripped, and a null
            // body is treated as an empty string.
            services.AddTransient<ISeoModelService<HtmlBlock>, SeoModelService<HtmlBlock>>(provider => new SeoModelService<HtmlBlock>
            (
                descExpr: m => StringHelper.RemoveHtml(m.Body ?? "")
            ));
            // The title is HtmlMeta.HtmlTitle when HtmlMeta exists and the title is non-empty.
            // Otherwise it falls back to PageTitle, so a page with HtmlMeta null or HtmlTitle ""
            // uses PageTitle.
            services.AddTransient<ISeoModelService<Page>, SeoModelService<Page>>(provider =>
                new SeoModelService<Page>(page => page.HtmlMeta == null || string.IsNullOrEmpty(page.HtmlMeta.HtmlTitle)? page.PageTitle : page.HtmlMeta.HtmlTitle));




            services.AddTransient<ConfigPaths, WebConfigPaths>();
            services.AddTransient<IPersistableService<WebSystemConfig>, FilePersistableServiceBase<WebSystemConfig>>();
            // SystemConfig is served through an override service parameterised with
            // WebSystemConfig, which has its own file persistence registered just above.
            services.AddTransient<IPersistableService<SystemConfig>, FilePersistableOverrideService<SystemConfig, WebSystemConfig>>();

            services.AddEventAggregator();
            // Registered after AddEventAggregator. With Microsoft DI the last registration of a
            // service type is the one returned when a single IEventAggregator is resolved.
            services.AddSingleton<IEventAggregator, global::EventAggregator.Blazor.EventAggregator>();
            services.AddScoped<Elvavex.Web.EventBus.IScopedEventBus, Elvavex.Web.EventBus.ScopedEventBus>();

            services.AddTransient<SiteRunWorker>();
            // Each worker is registered as itself and as IStartupTaskWorker, so resolving all
            // IStartupTaskWorker services yields every registered worker.
            services.AddTransient<IStartupTaskWorker, SiteRunWorker>();

            services.AddTransient<BackgroundSendmessageService>();
            services.AddTransient<IStartupTaskWorker, BackgroundSendmessageService>();

            // A singleton shared with the hosted service below. UseElvavexWeb sets its Disabled
            // flag to false during pipeline setup.
            services.AddSingleton<BackgroundTasks>();
            services.AddHostedService<BackgroundTasksService>();

            services.AddTransient<Elvavex.Web.Components.Admin.WebRazorHelper>();

            // Scans the entry assembly for types assignable to IDevComponentTemplate, so templates
            // defined by the hosting application can be resolved by type.
            var assembly = Assembly.GetEntryAssembly();
            var componentTypes = assembly.GetTypes().Where(it => typeof(Elvavex.Web.Components.IDevComponentTemplate).IsAssignableFrom(it));
            foreach (var type in componentTypes)
            {
                // Types the application has already registered are skipped, which avoids adding a
                // second transient descriptor for them.
                if (!services.Any(it => it.ServiceType == type))
                    services.AddTransient(type);
            }

            // The factory runs on each resolution of ISchemaConfigureService and checks the Seo
            // schema through the supplied callback.
            services.AddTransient<ISchemaConfigureService>(p => SchemaConfigureService.Create(p, (s, r) =>
            {
                s.CheckSchema<Seo>(r, true);
            }));
            // A throwaway provider built from the registrations made so far. Disposing it disposes
            // any singletons it created, so nothing resolved here may be kept.
            using (var provider = services.BuildServiceProvider())
            {
                // Registers version upgrades keyed by schema name. Seo and Message each receive a
                // SystemFieldsAddVersionUpgrade with their own version pair.
                provider.GetRequiredService<IDatabaseHelper>().AddSchemaUpgrade("Seo", new SystemFieldsAddVersionUpgrade(0, 1));
                provider.GetRequiredService<IDatabaseHelper>().AddSchemaUpgrade("Message", new SystemFieldsAddVersionUpgrade(1, 2));
            }
        }

        /// <summary>
        /// With no options a default is created whose AccountRepository is "base". An options
        /// object without an Environment counts as not testing.
        /// </summary>
        public static IServiceCollection AddElvavexIdentity(this IServiceCollection services, ElvavexWebOptions devOptions = null)
        {
            if(devOptions == null)
                devOptions = new ElvavexWebOptions { AccountRepository = "base" };

            // True when there is no environment or the environment is anything other than
            // TestingEnvironment.
            var isNotTesting = devOptions.Environment == null || !(devOptions.Environment is Environments.TestingEnvironment);
            if (isNotTesting)
            {
                // Assigned to a static, so the repository name applies process-wide, and a later
                // call with another name overwrites it.
                AccountDbContextVersions.RepositoryName = devOptions.AccountRepository;
                // Both the context and its options are scoped, giving one context per request
                // scope.
                services.AddDbContext<AccountDbContext>(ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                services.AddIdentity<AccountUser, IdentityRole>(options => { 
                    // Sign-in requires a confirmed account, while passwords do not need a
                    // non-alphanumeric character.
                    options.SignIn.RequireConfirmedAccount = true;
                    options.Password.RequireNonAlphanumeric = false;
                })
                    .AddSignInManager()
                    .AddDefaultTokenProviders()
                    .AddEntityFrameworkStores<AccountDbContext>();
                // Only registered outside testing. UseElvavexCms resolves AccountDbContextVersions
                // with GetRequiredService, so it depends on this branch having run.
                services.AddScoped<AccountDbContextVersions>();
                services.AddScoped<IElvavexAuthService, ElvavexAuthService<AccountUser>>();
            }
            //Regardless of environment
            

            services.ConfigureApplicationCookie(options => {
                // Applied in every environment. Unauthenticated requests are redirected to
                // /auth/login, with the return URL passed in a query parameter named "redirect".
                options.LoginPath = "/auth/login";
                options.ReturnUrlParameter = "redirect";
            });

            return services;
        }

        /// <summary>
        /// Image options are a singleton, and the processor behind IImageProcessor is the
        /// NetVips-based one.
        /// </summary>
        public static IServiceCollection AddImageService(this IServiceCollection services)
        {
            services.AddSingleton<IPersistableService<ImageOptions>, FilePersistableServiceBase<ImageOptions>>();
            services.AddTransient<ImageService>();
            services.AddTransient<IImageProcessor, NetVipsProcessor>();

            // These settings are process-wide for libvips. Cache.Max set to 0 keeps no cached
            // operations, and Concurrency set to 2 limits each operation to two worker threads.
            NetVips.Cache.Max = 0;
             NetVips.NetVips.Concurrency = 2;
            return services;
        }

        public static IServiceCollection AddElvavexWeb(this IServiceCollection services, ElvavexWebOptions devOptions)
        {
            // Stored statically because UseElvavexWeb and UseElvavexCms read these options later,
            // so AddElvavexWeb must run before either of them.
            options = devOptions;

            // Same testing check as in AddElvavexIdentity. Without an environment the full
            // registration path is taken.
            var isNotTesting = devOptions.Environment == null || !(devOptions.Environment is Environments.TestingEnvironment);

            // A singleton. UseElvavexWeb resolves it at startup so it exists before any request.
            services.AddSingleton<IExceptionNotificationService, ExceptionNotificationService>();
            // The debug log records while the environment allows debugging.
            services.AddSingleton<IDebugService>(new DebugService { IsEnabled = devOptions.Environment?.AllowDebug ?? false });

            // RegisterWebServices ends by building a temporary provider, so everything it needs,
            // such as IDatabaseHelper, must be registered before AddElvavexWeb is called.
            RegisterWebServices(services);

            // Adds this assembly's embedded schema resources under the "Elvavex.Web.Schemas."
            // prefix to the schema resource options.
            services.Configure<SchemaResourceOptions>(opts => opts.Add(typeof(CoreWebHelper).Assembly, "Elvavex.Web.Schemas.", 1));


            services.AddContentWithDefaults<Elvavex.Web.Models.Contents.Message>();

            // Language gets a delegate-built editor with two fields, its name and its UUID, each
            // with a display title.
            services.AddContentWithEditable<Language>((e, context) => new List<EditableFieldInfo>
            {
                e.ContentField(it => it.LanguageName).WithTitle("Název jazyka"),
                e.ContentField(it => it.UUID).WithTitle("Kód jazyka")
            });
            services.AddContentWithDefaults<LangTranslation>();

            services.AddTransient<ViewPageItemService>();
            // ViewPageItemService, PageHeadService and EmptyItemService all register under
            // IPageItemKeyService, so resolving the collection returns all three.
            services.AddTransient<IPageItemKeyService, ViewPageItemService>();
            // Registers the view page item key with its display title in the dynamic page item
            // editor's list of page types.
            DynamicPageItemEditable.AddPageType(ViewPageItemService.ServiceKey, "Šablona");
            services.AddTransient<KeyDependencyFactory<IPageItemKeyService, string>>();

            services.AddTransient<IPageItemKeyService, PageHeadService>();
            services.AddTransient<IPageItemKeyService, EmptyItemService>();

            // Transient is enough here because HttpContextAccessor keeps the current context in a
            // static AsyncLocal, so separate instances see the same request.
            services.AddTransient<IHttpContextAccessor, HttpContextAccessor>();

            services.AddTransient<HttpContextService>();

            services.AddScoped<BlazorRenderDependService>();
            // An open generic registration, so any IStateManager_old<T> resolves to
            // SessionStorageStateManager<T> within the scope.
            services.AddScoped(typeof(IStateManager_old<>), typeof(SessionStorageStateManager<>));
            services.AddScoped<FrontRequestInfoService>();

            services.AddScoped<IStateManager, DefaultStateManager>();

            services.AddTransient<SearchService>();
            services.AddTransient<SitemapService>();
            services.AddTransient<ISitemapItemService, PageSitemapService>();

            //Session set
            if (options.AddSession)
            {
                // add session cookie settings
                services.Configure<CookiePolicyOptions>(options =>
                {
                    options.CheckConsentNeeded = context => false; // Denies to ask for permissions to store cookies by GDPR
                    // A minimum of None means the cookie policy does not raise the SameSite
                    // setting of any cookie.
                    options.MinimumSameSitePolicy = Microsoft.AspNetCore.Http.SameSiteMode.None;
                });

                // The configure lambda runs only when the cache options are first resolved. By
                // then UseElvavexWeb has assigned sessionConnectionString, so that method must run
                // before any session is used.
                if (CoreWebHelper.options.UseSqlSession)
                {
                    // Stores sessions in dbo.__SessionCache. UseElvavexWeb creates that table and
                    // index when they are missing.
                    services.AddDistributedSqlServerCache(opts =>
                    {
                        // Read when the options are first built, not now, so it picks up the value
                        // UseElvavexWeb assigns later.
                        opts.ConnectionString = sessionConnectionString;
                        opts.SchemaName = "dbo";
                        opts.TableName = "__SessionCache";
                    });
                }
                else
                    services.AddDistributedMemoryCache();

                services.AddSession(opts =>
                {
                    // SessionTimeout is in minutes; a value of 20 gives a 20-minute idle timeout.
                    opts.IdleTimeout = TimeSpan.FromMinutes(options.SessionTimeout);
                    // Marked essential so the session cookie is still written when cookie consent
                    // would block non-essential cookies.
                    opts.Cookie.IsEssential = true;
                });

                services.AddScoped<DistributedSessionHolder>();
                services.AddTransient<DistributedSessionCreator>();
                services.AddTransient<SessionStateService>();
            }

            //set DataProtector keys
            var binDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Keys are persisted in a ".data_protection" folder next to this assembly, and
            // CreateSubdirectory creates it if missing. The application name separates key rings
            // of apps sharing the folder, and the lifetime is StorageTimeout days, so 90 means
            // keys last 90 days.
            services.AddDataProtection()
                .SetApplicationName(CoreWebHelper.options.ApplicationName)
                .PersistKeysToFileSystem(new DirectoryInfo(binDir).CreateSubdirectory(".data_protection"))
                    .SetDefaultKeyLifetime(TimeSpan.FromDays(CoreWebHelper.options.StorageTimeout));
            // One resolver instance is shared by the MVC, minimal-API and controller JSON settings
            // below, so all of them serialize the same set of types the same way.
            var jsonTypeResolver = ElvavexJsonTypeInfoResolver.GetOrCreate(services);

            services.Configure<Microsoft.AspNetCore.Mvc.JsonOptions>(options => { options.JsonSerializerOptions.TypeInfoResolver = jsonTypeResolver; });
            services.Configure<Microsoft.AspNetCore.Http.Json.JsonOptions>(options => { options.SerializerOptions.TypeInfoResolver = jsonTypeResolver; });
            services.AddControllers().AddJsonOptions(options => { options.JsonSerializerOptions.TypeInfoResolver = jsonTypeResolver; });

            

            // In tests there is no content-root file provider or custom Razor engine, which leaves
            // the static fileProvider null.
            if (isNotTesting)
            {
                using (var provider = services.BuildServiceProvider())
                {
                    var _env = provider.GetRequiredService<IHostEnvironment>();
                    var ftProv = _env.ContentRootFileProvider;
                    fileProvider = new ElvavexFileProvider(ftProv, Environment.Current); //This is needed after build, because build changes the paths
                    // The same instance is kept in the static field and registered as the
                    // IFileProvider singleton, so UseElvavexCms serves files through it.
                    services.AddSingleton<IFileProvider>(fileProvider);
                }

                services.Configure<RazorViewEngineOptions>(opts => opts.ViewLocationExpanders.Add(new ViewLocationExpander()));
                // The stock RazorViewEngine stays resolvable as a concrete type, while
                // IRazorViewEngine resolves to ElvavexRazorViewEngine.
                services.AddTransient<RazorViewEngine>();

                services.AddTransient<IRazorViewEngine, ElvavexRazorViewEngine>();
            }

            

            
            services.AddTransient<TranslationService>();
            services.AddSingleton<EditableServiceOptions>();
            // EditableService and the IEditable registrations below let each model type resolve
            // its own editor through IEditable<T>.
            services.AddTransient<EditableService>();
            services.AddTransient<IEditable<HtmlBlock>, HtmlBlockEditable>();
            services.AddTransient<IEditable<Label>, LabelEditable>();
            services.AddTransient<IEditable<Page>, PageEditable>();
            services.AddTransient<IEditable<Site>, SiteEditable>();
            services.AddTransient<IEditable<DynamicPageItem>, DynamicPageItemEditable>();

            services.AddTransient<IEditable<MailConfig>, MailConfigEditable>();
            services.AddTransient<IEditable<ReportConfig>, ReportConfigEditable>();
            services.AddTransient<IPersistableService<SmtpConfig>, FilePersistableServiceBase<SmtpConfig>>();
            // Mail is sent through ElvavexMailSender, which is registered transient, with SMTP
            // settings stored as a file-persisted config.
            services.AddTransient<IMessageSender, ElvavexMailSender>();
            services.AddTransient<MessageService>();

            // Scoped, so change notifications for SEO, styles and scripts are shared only within
            // one DI scope.
            services.AddScoped<INotifyChangeService<FrontSeo>, NotifyChangeService<FrontSeo>>();
            services.AddScoped<INotifyChangeService<FrontStyles>, NotifyChangeService<FrontStyles>>();
            services.AddScoped<INotifyChangeService<FrontScripts>, NotifyChangeService<FrontScripts>>();
            services.AddTransient<CssBundlingService>();
            services.AddTransient<JsBundlingService>();
            services.AddTransient<FrontHtmlService>();

            // A singleton that AddDynamicRazorPages later configures and adds to the endpoint data
            // sources.
            services.AddSingleton<DynamicEndpointDataSource>();


            services.AddTransient<IViewRenderService, ViewRenderService>();

            services.AddTransient<TemplateService>();
            services.AddTransient<DevGridService>();
            services.AddScoped<IModalService, ModalService>();


            // Image services are part of every AddElvavexWeb call, so the NetVips global settings
            // are applied here as well.
            services.AddImageService();

            // Custom editor controls are collected behind ICustomEditableControl;
            // LabelEditorControl is the one registered here.
            services.AddTransient<KeyDependencyFactory<ICustomEditableControl, string>>();
            services.AddTransient<ICustomEditableControl, LabelEditorControl>();


            services.AddTransient<AdminPageService>();
            services.AddTransient<KeyDependencyFactory<IAdminPageService, string>>();

            services.AddTransient<HtmlEditorService>();

            services.AddTransient<JavascriptService>();

            // Registers a script provider under the key "Elvavex.Core.Web"; it receives the front
            // HTML service and adds the script links for the current user.
            FrontHtmlService.DefaultScripts.SetValue("Elvavex.Core.Web", (frontService, scripts) =>
            {
                // Sysadmins get the unminified init script and everyone else the minified one. An
                // order of -10000 places it ahead of web-tools at -9999 in the head.
                scripts.Add(
                    frontService.AuthService.IsSysadmin() ? "/_content/Elvavex.Core.Web/js/app-init.js" : "/_content/Elvavex.Core.Web/js/app-init.min.js",
                    null,
                    true,
                    order: -10000,
                    location: FrontLinkLocation.Head);
                scripts.Add(
                    frontService.AuthService.IsSysadmin() ? "/_content/Elvavex.Core.Web/js/web-tools.js" : "/_content/Elvavex.Core.Web/js/web-tools.min.js",
                    null,
                    true,
                    order: -9999,
                    location: FrontLinkLocation.Head);
                // An order of 10000 puts the Blazor init script after the lower-ordered scripts.
                scripts.Add("/_content/Elvavex.Core.Web/js/blazor-init.js", null, true, order: 10000);
                // Only admins load the TinyMCE editor, and its Blazor bridge is added with
                // type="module" so the browser loads it as an ES module.
                if (frontService.AuthService.IsAdmin())
                {
                    scripts.Add("/_content/Elvavex.Core.Web/js/tinymce/tinymce.min.js");
                    scripts.Add("/_content/Elvavex.Core.Web/js/tinymce/tinymce-blazor.js", new Dictionary<string, string> { ["type"] = "module" });
                }


            });

            services.AddJavascriptReferences();


            // Defines a "sitemap" policy whose cached responses expire after 16 hours. The output
            // cache middleware itself is added in UseElvavexWeb.
            services.AddOutputCache(opts =>
            {
                opts.AddPolicy("sitemap", builder =>
                {
                    builder.Expire(TimeSpan.FromHours(16));
                });
            });

            // The modifier is stored under the key "pages" and runs only for Page models, adding
            // JSON-LD microdata to the page's SEO.
            AddSeoModifier<Page>(services, "pages", async (frontHtmlService, seo, page, site, cfg, type) =>
            {
                // The root page is the first page of the site with IsRootPage set, looked up
                // through the static service locator on each call.
                var rootPage = System.Linq.Enumerable.FirstOrDefault(Environment.GetService<IPageManager>().AllPages(site), it => it.IsRootPage);
                // The breadcrumb position counter is captured by the local iterator below, which
                // increments it as it yields items.
                var bclPosition = 0;
                // The WebSite microdata is emitted only for the page whose FullName matches the
                // root page, and only when the Microdata flag is requested.
                if (rootPage?.FullName == page.FullName && type.HasFlag(SeoSetType.Microdata))
                {
                     // https://developers.google.com/search/docs/appearance/site-names

                    seo.AddMicrodata<WebSiteJsonLd>(s =>
                    {
                        s.Name = site.DisplayName;
                        s.Url = frontHtmlService.GetAbsolutePageUrl(page, site);
                    });
                }
                // Breadcrumbs are built only for non-root pages.
                if (type.HasFlag(SeoSetType.Microdata) && !page.IsRootPage)
                {
                    // https://developers.google.com/search/docs/appearance/breadcrumb


                    seo.AddMicrodata<BreadcrumbListJsonLd>(bcl =>
                    {
                        // The counter is reset before the lazy iterator is enumerated by the list
                        // constructor, so positions start at 1 for every breadcrumb list.
                        bclPosition = 0;
                        bcl.ItemListElement = new(GetBreadcrumbListItem(bcl, frontHtmlService, page, seo));
                       
                    });
                }

                // Walks up the parent chain recursively and yields ancestors before the page
                // itself. For page b with parent a, and a with no parent while a root page exists,
                // the items come out as root 1, a 2, b 3.
                IEnumerable<BreadcrumbListItemJsonLd> GetBreadcrumbListItem(BreadcrumbListJsonLd bcl, FrontHtmlService frontHtmlService, Page p, FrontSeo s)
                {
                    // Ancestors are passed a null SEO, so a fresh one is filled for that page to
                    // get its own title and canonical URL.
                    if (s == null)
                    {
                        s = new();
                        frontHtmlService.SetPageSeo(s, null, p, site);
                    }

                    if (!p.IsRootPage)
                    {
                        //Label item list of Page object
                        if (p.Parent != null)
                        {
                            foreach (var item in GetBreadcrumbListItem(bcl, frontHtmlService, p.Parent, null))
                            {
                                yield return item;
                            }
                        }
                        else if (rootPage != null)
                        {
                            // A page with no parent still links to the root page. The root yields
                            // exactly one item, which First takes.
                            yield return GetBreadcrumbListItem(bcl, frontHtmlService, rootPage, null).First();
                        }

                    }
                    // Positions increase in yield order, so the current page always gets the
                    // highest number.
                    yield return new BreadcrumbListItemJsonLd { Position = ++bclPosition, Name = s.GetHtmlTitle(), Item = s.GetCanonical() };
                }
            });

            return services;
        }

        /// <summary>
        /// The options object is configured once here and registered as a singleton instance; with
        /// a null configure delegate it keeps its defaults.
        /// </summary>
        public static IServiceCollection AddPerfStats(this IServiceCollection services, Action<PerfStatsOptions> configure = null)
        {
            var opts = new PerfStatsOptions();
            configure?.Invoke(opts);
            services.AddSingleton(opts);
            services.AddTransient<PerfStatsService>();
            services.AddTransient<IStartupTaskWorker, PerfStatsService>();
            return services;
        }

        /// <summary>
        /// Depends on the static options set by AddElvavexWeb, and must run before any request so
        /// the session connection string is in place.
        /// </summary>
        public static IApplicationBuilder UseElvavexWeb(this IApplicationBuilder app)
        {
            // Creating the notifier hooks standard error (it replaces Console.Error).
            app.ApplicationServices.GetService<IExceptionNotificationService>();

            // Static web assets are enabled only when the builder object also implements
            // IWebHostBuilder.
            if (app is IWebHostBuilder webHostBuilder)
                webHostBuilder.UseStaticWebAssets();

            // Each listed repository gets a fire-and-forget task that creates its context and
            // disposes it right away.
            if(options.PreloadContexts != null)
            {
                foreach(var repo in options.PreloadContexts)
                {
                    // These tasks run without being awaited. Creating each repository context
                    // warms it up, and the instance itself is disposed.
                    Task.Run(() =>
                    {
                        using var db = RepositoryDbContext.Create(repo);
                    });
                }
            }

            if (options.AddSession)
            {
                app.UseSession();
                if(options.UseSqlSession)
                {
                    // Assigned here, before any request, so the SQL cache options registered in
                    // AddElvavexWeb can read it when they are first resolved.
                    sessionConnectionString = Helpers.SqlHelpers.GetConnectionString(options.SqlSessionRepository);
                    // The table and index are created on a background task that startup waits
                    // for. CheckOrCreateTable receives both scripts.
                    Task.Run(() =>
                    {
                        // The table and schema names match those given to the SQL cache options in
                        // AddElvavexWeb.
                        SqlHelpers.CheckOrCreateTable(sessionConnectionString, "__SessionCache", "dbo",
                            new[]
                            {
@"
CREATE TABLE [dbo].[__SessionCache](
	[Id] [nvarchar](449) NOT NULL,
	[Value] [varbinary](max) NOT NULL,
	[ExpiresAtTime] [datetimeoffset](7) NOT NULL,
	[SlidingExpirationInSeconds] [bigint] NULL,
	[AbsoluteExpiration] [datetimeoffset](7) NULL,
PRIMARY KEY CLUSTERED 
(
	[Id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
",
@"
CREATE NONCLUSTERED INDEX [Index_ExpiresAtTime] ON [dbo].[__SessionCache]
(
	[ExpiresAtTime] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
"
                            });
                    }).GetAwaiter().GetResult();
                }
            }
            // Added whether or not sessions are enabled, and given the same static options object.
            app.UseMiddleware<SessionKeyMiddleware>(options);
            // Uses the private overload below. A 404 response is re-executed at /error/404.
            app.UseStatusCodePagesWithReExecute("/error/{0}");

            // Background tasks are switched on only once the pipeline is configured.
            var backgroundTasks = app.ApplicationServices.GetService<BackgroundTasks>();
            backgroundTasks.Disabled = false;

            app.UseOutputCache();
            return app;
        }

        /// <summary>
        /// Same shape as the framework method, but it plugs the handler into Elvavex's own
        /// StatusCodePagesMiddleware.
        /// </summary>
        private static IApplicationBuilder UseStatusCodePagesWithReExecute(this IApplicationBuilder app, string pathFormat, string queryFormat = null)
        {
            if (app == null)
                throw new ArgumentNullException(nameof(app));

            var statusCodeOptions = new StatusCodePagesOptions { HandleAsync = CreateReExecuteHandler(pathFormat, queryFormat) };
            return app.UseMiddleware<Elvavex.Web.Error.StatusCodePagesMiddleware>(Microsoft.Extensions.Options.Options.Create(statusCodeOptions));
        }

        /// <summary>
        /// Re-runs the rest of the pipeline on a path built from the status code, then restores the
        /// request. With pathFormat "/error/{0}" and status 500 the new path is /error/500, and a
        /// null queryFormat gives an empty query string.
        /// </summary>
        internal static Func<StatusCodeContext, Task> CreateReExecuteHandler(string pathFormat, string queryFormat)
        {
            return async context =>
            {
                var httpContext = context.HttpContext;
                var statusCode = httpContext.Response.StatusCode;
                var newPath = new PathString(string.Format(CultureInfo.InvariantCulture, pathFormat, statusCode));
                var formattedQueryString = queryFormat == null ? null : string.Format(CultureInfo.InvariantCulture, queryFormat, statusCode);
                var newQueryString = queryFormat == null ? QueryString.Empty : new QueryString(formattedQueryString);

                var originalPath = httpContext.Request.Path;
                var originalQueryString = httpContext.Request.QueryString;
                // The original path base, path and query are recorded so the error page can see
                // what was requested; an empty query is stored as null.
                httpContext.Features.Set<IStatusCodeReExecuteFeature>(new StatusCodeReExecuteFeature
                {
                    OriginalPathBase = httpContext.Request.PathBase.Value,
                    OriginalPath = originalPath.Value,
                    OriginalQueryString = originalQueryString.HasValue ? originalQueryString.Value : null
                });

                // The endpoint and route values are cleared so routing matches the new path fresh
                // instead of reusing the original match.
                httpContext.SetEndpoint(null);
                var routeValuesFeature = httpContext.Features.Get<IRouteValuesFeature>();
                routeValuesFeature?.RouteValues?.Clear();

                httpContext.Request.Path = newPath;
                httpContext.Request.QueryString = newQueryString;
                try
                {
                    await context.Next(httpContext);
                }
                finally
                {
                    // Restored in finally so the original request is put back even when the error
                    // path throws.
                    httpContext.Request.QueryString = originalQueryString;
                    httpContext.Request.Path = originalPath;
                    httpContext.Features.Set<IStatusCodeReExecuteFeature>(null);
                }
            };
        }


        /// <summary>
        /// Serves static files through the file provider built in AddElvavexWeb, which also
        /// supplies content types. Responses are marked public and cacheable for one year (31536000
        /// seconds).
        /// </summary>
        public static IApplicationBuilder UseElvavexCms(this IApplicationBuilder app, IServiceProvider serviceProvider)
        {
            app.UseStaticFiles(new StaticFileOptions()
            {
                FileProvider = fileProvider,
                ServeUnknownFileTypes = options.ServeUnknownFileTypes,
                ContentTypeProvider = fileProvider,
                OnPrepareResponse = context => context.Context.Response.Headers["Cache-Control"] = "public, max-age=31536000"
            });



            using (var scope = app.ApplicationServices.CreateScope())
            {
                // Serilog is configured only when an IHostBuilder is resolvable from the scope.
                var hostBuilder  = scope.ServiceProvider.GetService<IHostBuilder>();
                if(hostBuilder != null)
                {
                    hostBuilder.UseSerilog((context, services, configuration) => configuration.ReadFrom.Configuration(context.Configuration).ReadFrom.Services(services)
                        .Enrich.FromLogContext()
                        .WriteTo.Console());
                }

                // The web system config is loaded once here because the Sentry DSN for the logging
                // setup below is read from it.
                var webConfig = scope.ServiceProvider.GetRequiredService<IPersistableService<WebSystemConfig>>().Get(new WebSystemConfig(), false);
                if (options != null && options.InitDefaultLogging)
                {
                    var logFactory = scope.ServiceProvider.GetService<ILoggerFactory>();
                    if (logFactory != null)
                    {
                        var appName = Assembly.GetEntryAssembly().GetName().Name;
                        // Sentry is added only when a DSN is configured, with its diagnostic level
                        // set to Error.
                        if (!string.IsNullOrEmpty(webConfig.SentryDsn))
                        {
                            logFactory.AddSentry(o =>
                            {
                                o.Dsn = webConfig.SentryDsn;
                                o.DiagnosticLevel = SentryLevel.Error;
                            });
                        }
                        // The doubled braces leave a literal {Date} for the file sink, so an entry
                        // assembly named Site logs to Logs/Site-{Date}.log with the date filled in
                        // per file.
                        logFactory.AddFile($"Logs/{appName}-{{Date}}.log",
                            outputTemplate: "{Timestamp:HH:mm:ss} -[{Level:u3}] {Message} {NewLine}{Properties}{NewLine}{Exception}<------------{NewLine}");
                    }
                }
                // AccountDbContextVersions is registered only by AddElvavexIdentity outside
                // testing, so this call requires that registration. The context is initialized
                // first, then roles are seeded, then users, because users may depend on roles.
                var db = scope.ServiceProvider.GetRequiredService<AccountDbContextVersions>();

                db.InitContext();
                db.SeedRoles();
                db.SeedUsers();

            }
            return app;
        }

        /// <summary>
        /// Resolves HttpContextService through the static locator on each call and asks it for the
        /// site of the given context.
        /// </summary>
        public static Site GetSite(this HttpContext context)
        {
            var fc = Environment.GetService<HttpContextService>();
            return fc.GetSiteFromContext(context);
        }

        /// <summary>
        /// Like GetSite, but returns the current page that HttpContextService finds for the
        /// context.
        /// </summary>
        public static Elvavex.Web.Models.Page GetPage(this HttpContext context)
        {
            var fc = Environment.GetService<HttpContextService>();
            return fc.GetCurrentPage(context);
        }

        /// <summary>
        /// Gives the singleton data source the route builder and PageService, then adds it to the
        /// endpoint sources, so it must be called during endpoint configuration.
        /// </summary>
        public static void AddDynamicRazorPages(this IEndpointRouteBuilder endpoints)
        {
            var optTemplate = endpoints.ServiceProvider.GetRequiredService<DynamicEndpointDataSource>();
            optTemplate.SetRouteBuilder(endpoints, endpoints.ServiceProvider.GetRequiredService<PageService>());
            endpoints.DataSources.Add(optTemplate);
        }


        /// <summary>
        /// Registers T as itself and as ContentBase, so enumerating ContentBase includes it. It
        /// also adds repository-backed persistence and the generic ContentEditable editor.
        /// </summary>
        public static IServiceCollection AddContentWithDefaults<T>(this IServiceCollection services) where T : ContentBase
        {
            services.AddTransient<T>();
            services.AddTransient<ContentBase, T>();
            services.AddTransient<IPersistableService<T>, RepositoryContextPersistableService<T>>();
            services.AddTransient<IEditable<T>, ContentEditable<T>>();

            return services;
        }

        /// <summary>
        /// Same as AddContentWithDefaults except the editor is the given type E.
        /// </summary>
        public static IServiceCollection AddContentWithEditable<T, E>(this IServiceCollection services)
            where T : ContentBase
            where E : class, IEditable<T>
        {
            services.AddTransient<T>();
            services.AddTransient<ContentBase, T>();
            services.AddTransient<IPersistableService<T>, RepositoryContextPersistableService<T>>();
            services.AddTransient<IEditable<T>, E>();

            return services;
        }

        /// <summary>
        /// The editor is built from the field delegate and the optional options delegate;
        /// getOptions may be left null.
        /// </summary>
        public static IServiceCollection AddContentWithEditable<T>(this IServiceCollection services, 
            Func<CustomEditable<T>, EditableContext, IEnumerable<EditableFieldInfo>> getFields, 
            Func<EditableContext, EditableOptions> getOptions = null)
            where T : ContentBase
        {
            services.AddTransient<T>();
            services.AddTransient<ContentBase, T>();
            services.AddTransient<IPersistableService<T>, RepositoryContextPersistableService<T>>();
            services.AddTransient<IEditable<T>>(provider => new CustomEditable<T>(getFields, getOptions));

            return services;
        }

        /// <summary>
        /// Registers T with editor E, then maps B to T and B's persistence to the descendant
        /// service. Being later registrations, these win when B or its persistence service is
        /// resolved singly.
        /// </summary>
        public static IServiceCollection ReplaceContentWithEditable<B, T, E>(this IServiceCollection services)
            where B : ContentBase
            where T : ContentBase, B
            where E : class, IEditable<T>, IEditable<B>
        {
            services.AddContentWithEditable<T, E>();
            services.AddTransient<B, T>();
            services.AddTransient<IPersistableService<B>, RepositoryContextPersistableDescendantService<B, T>>();

            return services;
        }

        /// <summary>
        /// Points B and its persistence service at T without registering any editor.
        /// </summary>
        public static void ReplaceContent<B, T>(this IServiceCollection services)
            where B : ContentBase
            where T : B
        {
            services.AddTransient<T>();
            services.AddTransient<B, T>();
            services.AddTransient<ContentBase, B>();
            services.AddTransient<ContentBase, T>();
            services.AddTransient<IPersistableService<T>, RepositoryContextPersistableService<T>>();
            services.AddTransient<IPersistableService<B>, RepositoryContextPersistableDescendantService<B, T>>();
        }

        /// <summary>
        /// A null, empty or whitespace key throws. The wrapper runs the modifier only when the
        /// model is a T and otherwise does nothing, so one modifier list can hold modifiers for
        /// many model types.
        /// </summary>
        public static void AddSeoModifier<T>(this IServiceCollection services, string key, Func<FrontHtmlService, FrontSeo, T, Site, IModuleConfig, SeoSetType, Task> modifier)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new Exception("Key for SeoModifier must be set");
            
            FrontHtmlService.SeoModelModifiers.SetValue(key, async (frontService, seo, model, site, cfg, type) =>
            {
                if (model is T t)
                    await modifier.Invoke(frontService, seo, t, site, cfg, type);
            });
        }

    }
}
