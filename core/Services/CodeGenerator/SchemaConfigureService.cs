/*
 * Wraps a configure callback so it can run later for a named repository. RepositoryService is
 * resolved from the provider at each Configure call, not when the wrapper is created. The
 * constructor is protected, so instances come from Create or from subclasses. GetRequiredService
 * throws when RepositoryService is not registered.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex.Services.CodeGenerator
{
    public class SchemaConfigureService : ISchemaConfigureService
    {
        private IServiceProvider provider;
        private Action<RepositoryService, string> configure;

        protected SchemaConfigureService(IServiceProvider provider, Action<RepositoryService, string> configure)
        {
            this.provider = provider;
            this.configure = configure;
        }

        /// <summary>
        /// A service that runs configure with a RepositoryService and the repository name.
        /// </summary>
        public static ISchemaConfigureService Create(IServiceProvider provider, Action<RepositoryService, string> configure)
        {
            return new SchemaConfigureService(provider, configure);
        }

        public void Configure(string repositoryName)
        {
            configure(provider.GetRequiredService<RepositoryService>(), repositoryName);
        }
    }
}
