using Elvavex.Authentication;
using Elvavex.Config;
using Elvavex.Enums;
using Elvavex.Environments;
using Elvavex.Example;
using Elvavex.Example.Components;
using Elvavex.Helpers;
using Elvavex.Web;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Models.Contents;
using Elvavex.Web.Models.SideBar;
using Elvavex.Web.Services;
using Elvavex.Web.Services.DynamicPage;
using Elvavex.Stubs.SqlServer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore.Diagnostics;

var builder = WebApplication.CreateBuilder(args);
// The web layer's scripts under /_content/Elvavex.Core.Web/, also when run from the build output.
builder.WebHost.UseStaticWebAssets();

// The CMS environment: Cms_Data under the content root, so its Razor views are found.
var contentRoot = builder.Environment.ContentRootPath;
var environment = new WebEnvironment(contentRoot, builder.Environment.WebRootPath, Path.Combine(contentRoot, "Cms_Data"),
    builder.Configuration.GetValue("Elvavex:EnvironmentType", EnvironmentType.Development), builder.Configuration.GetValue("Elvavex:AllowDebug", false));
Elvavex.Environment.SetEnvironment(environment);

// Machine translation: the LibreTranslate server (in the example, its stand-in on 127.0.0.1).
LibreTranslateService.LibreTranslateUrl = builder.Configuration.GetValue("Elvavex:LibreTranslateUrl", LibreTranslateService.LibreTranslateUrl);

var options = builder.Configuration.GetSection("Elvavex:Web").Get<ElvavexWebOptions>() ?? new ElvavexWebOptions();
options.Environment = environment;

ConfigPaths.RegisterServices(builder.Services);
// The T-SQL of the account seed reaches SQLite through the SQL Server stand-in.
builder.Services.AddSingleton<IInterceptor, SqlServerDialectInterceptor>();
builder.Services.AddElvavexIdentity(options);
builder.Services.AddElvavexWeb(options);
builder.Services.AddPerfStats();
builder.Services.AddRazorPages().AddRazorRuntimeCompilation();
builder.Services.AddServerSideBlazor();
builder.Services.AddScoped<IPageItemFactory, ExamplePageItemFactory>();
// The PDF writer of reports: a plain stand-in.
builder.Services.AddTransient<IReportService, Elvavex.Stubs.Reports.PlainPdfReportService>();
// The file manager that MultifileUpload renders: a plain file input, and the web root's /files.
builder.Services.AddScoped<IFileManagerService, ExampleFileManager>();
// Messages edited by the admin: their fields, two of them sortable, the recipients required.
builder.Services.AddContentWithEditable<Message>((e, context) => new List<EditableFieldInfo>
{
    sortable(e.ContentField(it => it.Subject).WithTitle("Předmět")),
    sortable(e.ContentField(it => it.Recipients).WithTitle("Příjemci").WithNotNull("Příjemci musí být vyplněni")),
    e.ContentField(it => it.Text).WithTitle("Text").WithEditor(EditFieldType.TextArea),
}, context => new EditableOptions { GridTitle = "Zprávy", AllowPopupCreate = true, AllowPopupEdit = true, AllowDelete = true });
// The admin pages at /admin/{key} (Pages/Admin.cshtml) and their sidebar items; the built-in items
// Dashboard (admin/) and Správce souborů (admin/file-manager) get the front info and the upload.
builder.Services.AddTransient<IAdminPageService>(p => new ComponentAdminPageService<FrontInfo>("", "Dashboard", p.GetService<IElvavexAuthService>()));
builder.Services.AddTransient<IAdminPageService>(p => new ComponentAdminPageService<ExampleUpload>("file-manager", "Správce souborů", p.GetService<IElvavexAuthService>()));
builder.Services.AddTransient<IAdminPageService>(p => new ContentGridAdminPageService<Language>(p, "languages", "languages"));
builder.Services.AddTransient<IAdminPageService>(p => new ContentGridAdminPageService<Message>(p, "messages",
    new PageAdminOptions<Message> { ModuleKey = "messages", PageSize = 5, PagingType = GridPaging.Paging }));
SidebarService.ItemServices.Add(new SideBarItemService(1, new SidebarItem { To = "admin/languages", Text = "Jazyky" }, new SidebarItem { To = "admin/messages", Text = "Zprávy" }));

var app = builder.Build();
Elvavex.Environment.Init(app.Services, environment);

// A page that throws is answered by the error page (its code defaults to 500).
app.UseExceptionHandler("/error");
app.UseElvavexWeb();
app.UseStaticFiles();
app.UseElvavexCms(app.Services);
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action}");
app.MapControllers();
app.MapRazorPages();
app.MapBlazorHub();
app.AddDynamicRazorPages();

// The example's first SystemAdmin (Example:Admin in appsettings.json), made once, so that someone can log in.
var admin = app.Configuration.GetSection("Example:Admin");
using (var scope = app.Services.CreateScope())
{
    if (await scope.ServiceProvider.GetRequiredService<UserManager<AccountUser>>().FindByNameAsync(admin["UserName"]) == null)
        await scope.ServiceProvider.GetRequiredService<IElvavexAuthService>().CreateUserAsync(admin["UserName"], admin["Email"], admin["Name"], admin["Password"],
            admin: true, AccountDbContextVersions.SytemAdminRole);
}

app.Run();

static EditableFieldInfo sortable(EditableFieldInfo field)
{
    field.AllowSort = true;
    return field;
}

public partial class Program { }
