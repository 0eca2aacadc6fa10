using System;
using System.Collections.Concurrent;
using System.IO;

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
            const string prefix = "/Cms_Data/";
            if (!virtualPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            return Path.Combine(Environment.Current.CmsDataPhysicalPath, virtualPath.Substring(prefix.Length).Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
