using System;
using System.IO;
using Elvavex.Environments;
using Elvavex.Persistency;
using Elvavex.Services;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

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
        /// The content services: schema resources and upgrades, RepositoryService and the stores of
        /// repositories and schemas. Content types are added by the derived fixture.
        /// </summary>
        protected virtual void registerServices(IServiceCollection services, TestingEnvironment env)
        {
            services.AddSingleton<IEnvironment>(env);
            services.AddLogging();
            services.AddOptions();
            services.TryAddSingleton<IDatabaseHelper, DatabaseHelper>();
            services.TryAddTransient<RepositoryService>();
            services.TryAddSingleton(new RepositoryContextPersistableOptions());
            services.TryAddTransient<IPersistableService<Repository>, RepositoryPersistableService>();
            services.TryAddTransient<IPersistableService<Schema>, RepositorySchemaPersistableService>();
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
