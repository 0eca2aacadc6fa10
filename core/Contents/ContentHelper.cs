using System;
using System.Collections.Concurrent;

namespace Elvavex.Contents
{
    public static class ContentHelper
    {
        private static ConcurrentDictionary<Type, string> schemaNames = new ConcurrentDictionary<Type, string>();

        /// <summary>
        /// The schema name a content type passes to the ContentBase constructor.
        /// </summary>
        public static string GetSchemaName(Type contentType)
        {
            return schemaNames.GetOrAdd(contentType, t => ((ContentBase)Activator.CreateInstance(t)).SchemaName);
        }

        /// <summary>
        /// Physical path of a content file's virtual path ("/Cms_Data/..."), or null for any other
        /// value.
        /// </summary>
        internal static string MapContentFilePath(string virtualPath)
        {
            return virtualPath.StartsWith("/Cms_Data/", StringComparison.OrdinalIgnoreCase) ? Environment.Current.MapVirtualPath(virtualPath) : null;
        }
    }
}
