using System;
using System.IO;
using Elvavex.Persistency;
using Elvavex.Sites;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Elvavex.Config
{
    /// <summary>
    /// The file layout of the file-backed persistable services, relative to Cms_Data.
    /// In a path, {0} is the site's folder (e.g. "Sites/base") and {1} the item's path.
    /// </summary>
    public class ConfigPaths
    {
        /// <summary>
        /// Site items: "{0}/{Type}s/{1}.json" (e.g. Sites/base/Labels/title.json); other
        /// records (single configs): "Config/{1}.json".
        /// </summary>
        public virtual string GetPath(object service)
        {
            var itemType = getItemType(service);
            if (typeof(ISitePersistable).IsAssignableFrom(itemType))
                return "{0}/" + itemType.Name + "s/{1}.json";

            return "Config/{1}.json";
        }

        /// <summary>
        /// The data file that goes with the json file at path; {0} is the item's name.
        /// </summary>
        public virtual string GetDataFile(object service, string path)
        {
            return Path.ChangeExtension(path, ".data");
        }

        /// <summary>
        /// T of the FilePersistableServiceBase&lt;T&gt; the service derives from.
        /// </summary>
        static Type getItemType(object service)
        {
            for (var type = service.GetType(); type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(FilePersistableServiceBase<>))
                    return type.GetGenericArguments()[0];
            }
            throw new ArgumentException($"{service.GetType().Name} is not a file persistable service.", nameof(service));
        }

        /// <summary>
        /// Registers the core's own services. ConfigPaths is added only when none is registered,
        /// so a host's own ConfigPaths registration takes precedence whatever the order.
        /// </summary>
        public static void RegisterServices(IServiceCollection services)
        {
            services.AddMemoryCache();
            services.TryAddSingleton<ConfigSerializer>();
            services.TryAddTransient<ConfigPaths>();

            services.TryAddTransient<SiteManager>();
            services.TryAddTransient<ISiteManager, SiteManager>();
            services.TryAddTransient<IPersistableService<Site>, SiteManager>();
            services.TryAddTransient<IPersistableService<Label>, FilePersistableServiceBase<Label>>();
            services.TryAddTransient<IPersistableService<HtmlBlock>, FilePersistableServiceBase<HtmlBlock>>();

            services.AddOptions();
            services.TryAddTransient<Elvavex.Services.RepositoryService>();
            services.TryAddSingleton<IDatabaseHelper, DatabaseHelper>();
            services.TryAddTransient<IPersistableService<Elvavex.Contents.Repository>, RepositoryPersistableService>();
            services.TryAddTransient<IPersistableService<Elvavex.Contents.Schema>, RepositorySchemaPersistableService>();
            services.TryAddSingleton(new RepositoryContextPersistableOptions());
        }
    }
}
