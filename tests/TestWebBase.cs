/*
 * Extends the content test setup with configuration paths, the schemas embedded in the web
 * assembly, and the Language and Message content types. registerWebServices is a separate virtual
 * step. It adds MVC core with the Razor view engine, mail and message services, a settable
 * HttpContextAccessor and the image service, so tests get what rendering views and sending
 * messages need.
 */
using Elvavex.Authentication;
using Elvavex.Authentication.NoAuth;
using Elvavex.Config;
using Elvavex.Contents;
using Elvavex.Contents.Testing;
using Elvavex.Edit;
using Elvavex.Environments;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Services;
using Elvavex.Services.Media;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Contents;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using Moq;
using System.Diagnostics;
using Xunit;

namespace Elvavex.Web.Tests;

public abstract class TestWebBase : ContentTestBase
{
    protected override void registerServices(IServiceCollection services, TestingEnvironment env)
    {
        base.registerServices(services, env);
        Elvavex.Config.ConfigPaths.RegisterServices(services);
        // Schemas embedded in the web assembly under the "Elvavex.Web.Schemas." prefix are made
        // visible to the tests.
        services.Configure<SchemaResourceOptions>(opts => opts.Add(typeof(CoreWebHelper).Assembly, "Elvavex.Web.Schemas.", 1));

        // Registers Language and Message with CoreWebHelper's default content services.
        CoreWebHelper.AddContentWithDefaults<Language>(services);
        CoreWebHelper.AddContentWithDefaults<Message>(services);
    }
    protected virtual void registerWebServices(IServiceCollection services, TestingEnvironment env)
    {
        services.AddTransient<Microsoft.Extensions.Logging.ILogger<MessageService>, NullLogger<MessageService>>();
        var builder = services.AddMvcCore();
        builder.AddRazorViewEngine();
        var diagnostic = new DiagnosticListener("test");
        // The same DiagnosticListener is registered both as DiagnosticSource and as its own type,
        // so a request for either type resolves this one instance.
        services.AddSingleton<DiagnosticSource>(diagnostic);
        services.AddSingleton(diagnostic);

        services.AddTransient<IViewRenderService, ViewRenderService>();
        services.AddTransient<IPersistableService<SmtpConfig>, FilePersistableServiceBase<SmtpConfig>>();
        services.AddTransient<IMessageSender, ElvavexMailSender>();
        services.AddTransient<MessageService>();
        services.AddTransient<ContentBase, Message>();

        CoreWebHelper.RegisterWebServices(services);
        // A singleton whose HttpContext tests can assign directly, so every service resolved in a
        // test sees the same context.
        services.AddSingleton<IHttpContextAccessor, Testing.HttpContextAccessor>();
        services.AddTransient<HttpContextService>();
        services.Configure<RazorViewEngineOptions>(opts =>
        {
            opts.ViewLocationExpanders.Add(new ViewLocationExpander()); // přidává přístup k View v adresáři Elvavex.Web (tzn. přístup k layoutům a view komponentám)
        });
        // The concrete RazorViewEngine is registered separately so that ElvavexRazorViewEngine can
        // be resolved on top of it as IRazorViewEngine.
        services.AddTransient<RazorViewEngine>();
        services.AddTransient<IRazorViewEngine, ElvavexRazorViewEngine>();
        // IViewRenderService is registered twice, and a single resolution returns this later
        // registration.
        services.AddTransient<IViewRenderService, ViewRenderService>();

        CoreWebHelper.AddImageService(services);
    }
    
}
