/*
 * Finds component content and template types by name across a shared set of registered assemblies,
 * and creates content instances. Assemblies join the set through AddComponentAssembly. Each
 * constructor call also adds the entry assembly. Lookups scan every type assignable to
 * IDevComponentContent or IDevComponentTemplate. Names map to a type's last namespace segment,
 * with underscores in the namespace standing for dots in the name. Types in a CustomTemplates
 * namespace are matched by class name instead. Each lookup result, misses included, is stored in
 * the injected memory cache.
 */
using Elvavex.Web.Components;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elvavex.Web.Services
{
    public class ComponentContentService
    {

        /// <summary>
        /// Shared by all instances; writers lock on the list itself so an assembly is never added
        /// twice.
        /// </summary>
        internal static List<Assembly> ComponentAssemblies = new();

        protected IMemoryCache cache;
        public static void AddComponentAssembly(Assembly assembly)
        {
            lock (ComponentAssemblies)
                if (!ComponentAssemblies.Contains(assembly))
                    ComponentAssemblies.Add(assembly);
        }
        public ComponentContentService(IMemoryCache cache)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            lock (ComponentAssemblies)
                if (!ComponentAssemblies.Contains(entryAssembly))
                    ComponentAssemblies.Add(entryAssembly);
            this.cache = cache;
        }
        public IEnumerable<string> GetAllContentNames()
        {
            var res = ComponentAssemblies
                .SelectMany(it => it.GetTypes())
                .Where(it => it.IsAssignableTo(typeof(IDevComponentContent)) ||
                            it.IsAssignableTo(typeof(IDevComponentTemplate))
                );

            return res.Select(it => getContentTypeName(it));
        }

        /// <summary>
        /// Example: namespace Site.Components.Menu_Item gives Menu.Item. Class Header in
        /// Site.CustomTemplates gives CustomTemplates.Header. A last segment of Components in any
        /// casing gives the bare class name, as does CustomTemplates in other casing.
        /// </summary>
        private static string getContentTypeName(Type it)
        {
            //Custom Component names with minus or underscore
            //Component folder name actually = Namespace - CustomTemplates (the files replace folder _ with . when we define it as view)
            var folder = it.Namespace!.Substring(it.Namespace.LastIndexOf(".") + 1).Replace("_", ".");

            if (folder == "CustomTemplates")
                return "CustomTemplates." + it.Name;
            else if (folder.Equals("Components", StringComparison.OrdinalIgnoreCase) ||
                    folder.Equals("CustomTemplates", StringComparison.OrdinalIgnoreCase))
                return it.Name;
            else
                return folder;
        }
        public Type? GetContentType(string componentName)
            => GetContentType(componentName, typeof(IDevComponentContent));

        public Type? GetComponentTemplateType(string typeName)
            => GetContentType(typeName, typeof(IDevComponentTemplate));
        public Type? GetContentType(string componentName, Type interfaceType)
        {
            // For example, Menu.Item with IDevComponentContent gives the key
            // Menu.Item_IDevComponentContent, so content and template lookups for one name are
            // cached apart.
            var cacheKey = componentName + "_" + interfaceType.Name;
            var res = cache.Get<Type>(cacheKey);

            if (res == null)
            {
                var its = ComponentAssemblies
                        .Where(it => it != null)
                        .SelectMany(it => it.GetTypes())
                        .Where(it => it.IsAssignableTo(interfaceType));

                if (componentName.StartsWith("CustomTemplates"))
                    /*
                     * we have CustomTemplates folder for Core Template code replacenent (not the actual pablished Template)
                     * we identify it with namespaces
                     */
                    res = its.Where(it => it.Namespace!.EndsWith(".CustomTemplates"))
                             .Where(it => it.Name == componentName.Substring(16)) // .CustomTemplates.
                             .FirstOrDefault();
                else
                    res = its.Where(it => it.Namespace!.EndsWith("." + componentName.Replace(".", "_")))//Underscore for child Templates .
                             .FirstOrDefault();

                // typeof(object) marks a miss in the cache, so later calls return null without
                // rescanning. An assembly added afterwards is not searched for that name while the
                // entry stays cached.
                if (res == null)
                    res = typeof(object);


                cache.Set(cacheKey, res); // no matter the type is not found it will be cachec
            }
            return res == typeof(object) ? null : res; //null is object

        }

        public IDevComponentContent? GetContent(string componentName)
        {
            var type = GetContentType(componentName);
            // Activator.CreateInstance needs a public parameterless constructor on the found type
            // and throws otherwise.
            return type == null ? null : (IDevComponentContent)Activator.CreateInstance(type)!;
        }
    }
}
