using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Elvavex.Config;
using Elvavex.Helpers;
using Elvavex.Sites;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Stores each item as a JSON file under Cms_Data at ConfigPaths.GetPath, with an optional
    /// data file beside it (ConfigPaths.GetDataFile). Site items (ISitePersistable) live in their
    /// site's folder; a child site sees the items of its parent sites (see SitePersistableBase).
    /// Loaded file texts are kept in the memory cache until an item of the type is saved or deleted.
    /// </summary>
    public class FilePersistableServiceBase<T> : IPersistableService<T>, IFilePersistableService where T : IPersistable, new()
    {
        /// <summary>
        /// Cancelled on every save or delete of a T, which drops all cached T files.
        /// </summary>
        static CancellationTokenSource changes = new CancellationTokenSource();

        protected ConfigSerializer serializer;
        protected ConfigPaths paths;
        protected IMemoryCache cache;

        /// <summary>
        /// When set, the lists returned by All are cached as well as single items.
        /// </summary>
        protected bool useFullCache;

        public FilePersistableServiceBase(ConfigSerializer serializer, ConfigPaths paths, IMemoryCache cache)
        {
            this.serializer = serializer;
            this.paths = paths;
            this.cache = cache;
        }

        /// <summary>
        /// A stored file: its text and the full name of the site that holds it.
        /// </summary>
        record StoredFile(string Json, string Site);

        protected virtual string getCacheKey(T item)
        {
            return typeof(T).FullName + "_" + (item as ISitePersistable)?.SiteName + "_" + getItemPath(item);
        }

        static string getItemPath(T item) => item is SitePersistableBase sp ? sp.GetRelativePath() : item.UUID;

        static string getStoreSite(T item) => item is SitePersistableBase sp ? sp.GetStoreSite() : (item as ISitePersistable)?.SiteName;

        static string getSiteFolder(string siteName) => siteName == null ? "" : new Site(siteName).GetFolder();

        static string toPhysical(string relativePath) => Path.Combine(Environment.Current.CmsDataPhysicalPath, relativePath.Replace('/', Path.DirectorySeparatorChar));

        static string toAppRelative(string relativePath) => "/" + Path.GetFileName(Environment.Current.CmsDataPhysicalPath.TrimEnd('/', '\\')) + "/" + relativePath;

        /// <summary>
        /// The json file of the item in the given site's folder, relative to Cms_Data.
        /// </summary>
        string getRelativeFilePath(T item, string siteName) => string.Format(paths.GetPath(this), getSiteFolder(siteName), getItemPath(item));

        protected string GetRelativeFilePath(T item) => getRelativeFilePath(item, getStoreSite(item));

        string getRelativeDataFile(T item) => string.Format(paths.GetDataFile(this, GetRelativeFilePath(item)), item.UUID);

        /// <summary>
        /// The physical path of the item's data file.
        /// </summary>
        public string GetDataFilePath(T item) => toPhysical(getRelativeDataFile(item));

        /// <summary>
        /// The item's data file as an app-relative path, "/Cms_Data/Sites/...".
        /// </summary>
        protected string GetRelativeDataFilePath(T item) => toAppRelative(getRelativeDataFile(item));

        /// <summary>
        /// Writes the item's data file.
        /// </summary>
        public void SetData(T item, Stream data)
        {
            IOHelper.SaveToFile(data, GetDataFilePath(item), true);
        }

        StoredFile readFile(string relativePath, string siteName)
        {
            var path = toPhysical(relativePath);
            return File.Exists(path) ? new StoredFile(File.ReadAllText(path), siteName) : null;
        }

        /// <summary>
        /// The item's file in its own site or else in the nearest parent site that has one.
        /// </summary>
        StoredFile find(T dummy)
        {
            if (dummy is not ISitePersistable sp)
                return readFile(getRelativeFilePath(dummy, null), null);

            if (sp.SiteName == null) return null;

            for (var site = new Site(sp.SiteName); site != null; site = site.Parent)
            {
                var file = readFile(getRelativeFilePath(dummy, site.FullName), site.FullName);
                if (file != null) return file;
            }
            return null;
        }

        void cacheSet(string key, object value)
        {
            cache.Set(key, value, new MemoryCacheEntryOptions().AddExpirationToken(new CancellationChangeToken(changes.Token)));
        }

        static void changed()
        {
            var old = changes;
            changes = new CancellationTokenSource();
            old.Cancel();
        }

        /// <summary>
        /// Builds the item of a stored file for the site it was asked for: an item from another
        /// site's folder is inherited (IsLocalized false, OriginalSite = the holder).
        /// </summary>
        T load(StoredFile file, T dummy, string siteName)
        {
            var item = serializer.Deserialize<T>(file.Json);
            item.Init(dummy);
            if (item is SitePersistableBase sp)
            {
                sp.SiteName = siteName;
                sp.IsLocalized = file.Site == siteName;
                sp.OriginalSite = sp.IsLocalized ? null : file.Site;
            }
            return item;
        }

        public virtual T Get(T dummy, bool throwIfNotExist = false)
        {
            var key = getCacheKey(dummy);
            if (!cache.TryGetValue(key, out StoredFile file))
            {
                file = find(dummy);
                if (file != null) cacheSet(key, file);
            }

            if (file == null)
            {
                // A single-record config with no file yet is its defaults.
                if (dummy is ConfigBase) return dummy;
                if (throwIfNotExist) throw new Exception($"{typeof(T).Name} '{dummy.UUID}' not found.");
                return default;
            }

            return load(file, dummy, (dummy as ISitePersistable)?.SiteName);
        }

        /// <summary>
        /// UUID "*" lists all items at that level (for hierarchical items: the children of the
        /// filter's Parent); another UUID gives that one item. SiteName picks the site's own
        /// items; without SiteName, the items of every site are listed.
        /// </summary>
        public virtual IEnumerable<T> All(T filter)
        {
            IEnumerable<string> sites = new string[] { null };
            if (filter is ISitePersistable sp)
            {
                var siteManager = Environment.GetService<ISiteManager>(null, false);
                sites = sp.SiteName != null ? new[] { sp.SiteName } : siteManager.AllSites().Select(it => it.FullName).ToList();
            }

            var result = new List<T>();
            foreach (var siteName in sites)
            {
                var pattern = getRelativeFilePath(filter, siteName);
                var key = "All_" + typeof(T).FullName + "_" + pattern;

                if (!useFullCache || !cache.TryGetValue(key, out List<StoredFile> files))
                {
                    files = findAll(pattern, siteName);
                    if (useFullCache) cacheSet(key, files);
                }

                foreach (var file in files)
                {
                    var item = load(file, filter, siteName);
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The files matching a relative path whose one segment may hold "*".
        /// </summary>
        List<StoredFile> findAll(string pattern, string siteName)
        {
            var segments = pattern.Split('/');
            var i = Array.FindIndex(segments, it => it.Contains('*'));
            if (i < 0)
            {
                var file = readFile(pattern, siteName);
                return file == null ? new List<StoredFile>() : new List<StoredFile> { file };
            }

            var dir = toPhysical(string.Join("/", segments.Take(i)));
            if (!Directory.Exists(dir)) return new List<StoredFile>();

            var rest = string.Join("/", segments.Skip(i + 1));
            var found = rest == ""
                ? Directory.GetFiles(dir, segments[i])
                : Directory.GetDirectories(dir, segments[i]).Select(it => Path.Combine(it, rest.Replace('/', Path.DirectorySeparatorChar)));

            return found
                .Where(File.Exists)
                .OrderBy(it => it, StringComparer.Ordinal)
                .Select(it => new StoredFile(File.ReadAllText(it), siteName))
                .ToList();
        }

        public virtual IEnumerable<T> All(Expression<Func<T, bool>> predicate)
        {
            var filter = new T();
            filter.UUID = "*";
            return All(filter).Where(predicate.Compile());
        }

        /// <summary>
        /// Writes the item's json file into the folder of the site that holds it.
        /// </summary>
        public virtual void Save(T item)
        {
            var path = toPhysical(GetRelativeFilePath(item));
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            if (item.UtcCreationDate == default) item.UtcCreationDate = DateTime.UtcNow;
            item.UtcLastModificationDate = DateTime.UtcNow;
            File.WriteAllText(path, serializer.Serialize(item));
            item.IsDummy = false;
            changed();
        }

        /// <summary>
        /// Removes the item's json and data files. When the item has a folder of its own (the
        /// folder is named after it), the folder goes with all it holds, sub-items included.
        /// </summary>
        public virtual void Delete(T item)
        {
            var path = toPhysical(GetRelativeFilePath(item));
            var dataPath = GetDataFilePath(item);
            var dir = Path.GetDirectoryName(path);

            if (Path.GetFileName(dir) == item.UUID && !Path.GetFileNameWithoutExtension(path).Equals(item.UUID))
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            else
            {
                if (File.Exists(path)) File.Delete(path);
                if (File.Exists(dataPath)) File.Delete(dataPath);
            }
            changed();
        }

        string IFilePersistableService.GetFilePath(IPersistable item) => toPhysical(GetRelativeFilePath((T)item));

        string IFilePersistableService.GetDataFilePath(IPersistable item) => GetDataFilePath((T)item);

        string IFilePersistableService.GetRelativeDataFilePath(IPersistable item) => GetRelativeDataFilePath((T)item);

        string IFilePersistableService.GetRelativeDirectory(IPersistable item)
        {
            var path = GetRelativeFilePath((T)item);
            return toAppRelative(path.Substring(0, path.LastIndexOf('/')));
        }
    }
}
