using System;
using System.Linq;
using Elvavex.Common;
using Elvavex.Environments;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Elvavex
{
    /// <summary>
    /// Static service locator and the current host environment.
    /// </summary>
    public static class Environment
    {
        static IServiceProvider provider;

        public static IEnvironment Current { get; private set; }

        /// <summary>
        /// Sets the host environment. It can be called before the service provider exists, so
        /// service registration code may read Current.
        /// </summary>
        public static void SetEnvironment(IEnvironment environment)
        {
            Current = environment;
        }

        /// <summary>
        /// Sets the built root service provider (and the environment, when given).
        /// </summary>
        public static void Init(IServiceProvider serviceProvider, IEnvironment environment = null)
        {
            provider = serviceProvider;
            if (environment != null) Current = environment;
        }

        public static T GetService<T>(string key = null, bool scoped = true)
        {
            return (T)GetService(typeof(T), key, scoped);
        }

        /// <summary>
        /// Resolves from the current request's services when scoped and a request exists, else
        /// from the root provider. A key picks, among all registered services of the type, the
        /// IKeyService&lt;string&gt; that matches it with the highest Priority. Null when nothing
        /// matches.
        /// </summary>
        public static object GetService(Type type, string key = null, bool scoped = true)
        {
            var services = provider;
            if (services == null) return null;

            if (scoped)
            {
                var context = services.GetService<IHttpContextAccessor>()?.HttpContext;
                if (context?.RequestServices != null) services = context.RequestServices;
            }

            if (key == null) return services.GetService(type);

            return new KeyDependencyFactory<IKeyService<string>, string>(services.GetServices(type).OfType<IKeyService<string>>()).GetKeyService(key);
        }
    }
}
