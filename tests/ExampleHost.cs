using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The example host on a copy of its settings and Cms_Data in a temporary content root, so tests can change
    /// pages and databases freely. The web layer keeps static state, so one host serves all tests.
    /// </summary>
    public class ExampleHost : WebApplicationFactory<Program>
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "elvavex-tests-" + Guid.NewGuid().ToString("N"));

        public string CmsData => Path.Combine(Root, "Cms_Data");

        public ExampleHost()
        {
            var example = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example"));
            Copy(Path.Combine(example, "Cms_Data"), CmsData);
            // The web root's /files (not a cache a run of the example may have left in it).
            Copy(Path.Combine(example, "wwwroot", "files"), Path.Combine(Root, "wwwroot", "files"));
            File.Copy(Path.Combine(example, "appsettings.json"), Path.Combine(Root, "appsettings.json"));
        }

        /// <summary>
        /// A client logged in as a new user made through the web layer's auth service.
        /// </summary>
        public async Task<HttpClient> LoginAsync(string userName, params string[] roles)
        {
            using (var scope = Services.CreateScope())
            {
                var auth = scope.ServiceProvider.GetRequiredService<Elvavex.Authentication.IElvavexAuthService>();
                await auth.CreateUserAsync(userName, userName + "@example.test", userName, "Secret123", admin: true, roleNames: roles);
            }
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            var login = await client.PostAsync("/post-login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = userName, ["password"] = "Secret123" }));
            Assert.Equal("/", login.Headers.Location.ToString());
            return client;
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseContentRoot(Root);
            // As `dotnet run` starts it: the locator resolves some scoped services from the root.
            builder.UseEnvironment("Production");
            // The debug log records (the example's Elvavex:AllowDebug turned on).
            builder.UseSetting("Elvavex:AllowDebug", "true");
        }

        /// <summary>
        /// Copies the tracked data only: databases and bundles that a run of the example left are skipped.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from).Where(it => !it.EndsWith(".db")))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from).Where(it => Path.GetFileName(it) != "bundles"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<ExampleHost>
    {
    }
}
