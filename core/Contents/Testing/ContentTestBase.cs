using System;
using System.IO;
using Elvavex.Config;
using Elvavex.Environments;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Contents.Testing
{
    /// <summary>
    /// The base of test fixtures: each instance gets a TestingEnvironment in a new temporary folder
    /// (so its repositories are new SQLite files), registers its services through registerServices
    /// and sets the built provider as Elvavex.Environment's.
    /// </summary>
    public abstract class ContentTestBase : IDisposable
    {
        protected ContentTestBase()
        {
            var root = Path.Combine(Path.GetTempPath(), "elvavex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Cms_Data"));
            Directory.CreateDirectory(Path.Combine(root, "wwwroot"));
            TestEnvironment = new TestingEnvironment(root);
            Environment.SetEnvironment(TestEnvironment);

            var services = new ServiceCollection();
            registerServices(services, TestEnvironment);
            ServiceProvider = services.BuildServiceProvider();
            Environment.Init(ServiceProvider, TestEnvironment);
        }

        protected TestingEnvironment TestEnvironment { get; }

        protected ServiceProvider ServiceProvider { get; }

        /// <summary>
        /// The environment, logging and the core's own services (ConfigPaths.RegisterServices).
        /// Content types are added by the derived fixture.
        /// </summary>
        protected virtual void registerServices(IServiceCollection services, TestingEnvironment env)
        {
            services.AddSingleton<IEnvironment>(env);
            services.AddLogging();
            ConfigPaths.RegisterServices(services);
        }

        public virtual void Dispose()
        {
            ServiceProvider.Dispose();
            SqliteConnection.ClearAllPools();
            var root = Path.GetDirectoryName(TestEnvironment.CmsDataPhysicalPath);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }
    }
}
