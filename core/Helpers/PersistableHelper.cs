using System;
using System.Reflection;
using Elvavex.Contents;
using Elvavex.Persistency;

namespace Elvavex.Helpers
{
    /// <summary>
    /// Loads and stores records through the IPersistableService&lt;T&gt; registered for their
    /// runtime type.
    /// </summary>
    public static class PersistableHelper
    {
        static object getService(Type itemType, out Type serviceType)
        {
            serviceType = typeof(IPersistableService<>).MakeGenericType(itemType);
            return Environment.GetService(serviceType)
                ?? throw new InvalidOperationException($"No IPersistableService<{itemType.Name}> is registered.");
        }

        static object invoke(object item, string method, params object[] args)
        {
            var service = getService(item.GetType(), out var serviceType);
            return serviceType.GetMethod(method).Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static IFilePersistableService GetFileService(IPersistable item)
        {
            return getService(item.GetType(), out _) as IFilePersistableService
                ?? throw new InvalidOperationException($"{item.GetType().Name} is not stored in files.");
        }

        /// <summary>
        /// The stored record with the dummy's key, or null when there is none. The flag changes nothing.
        /// </summary>
        public static T AsActual<T>(this T dummy, bool flag = true) where T : IPersistable
        {
            return (T)invoke(dummy, "Get", dummy, false);
        }

        /// <summary>
        /// The stored record, or the dummy itself (IsDummy set) when there is none.
        /// </summary>
        public static T AsActualOrCreate<T>(this T dummy) where T : IPersistable
        {
            var item = dummy.AsActual();
            if (item != null) return item;

            dummy.IsDummy = true;
            return dummy;
        }

        public static void Save(this IPersistable item)
        {
            invoke(item, "Save", item);
        }

        public static void Save(ContentBase item)
        {
            invoke(item, "Save", item);
        }

        /// <summary>
        /// Deletes the record through the service of its runtime type.
        /// </summary>
        public static void DeleteDescendant(IPersistable item)
        {
            invoke(item, "Delete", item);
        }

        /// <summary>
        /// The physical path of a file-stored record's json file.
        /// </summary>
        public static string GetFilePath(IPersistable item)
        {
            return GetFileService(item).GetFilePath(item);
        }
    }
}
