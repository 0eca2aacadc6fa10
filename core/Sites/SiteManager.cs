/*
 * Stores sites as site.json files in nested folders under Cms_Data and rebuilds the tree by
 * walking those folders. Get loads a site's parent chain first, so a site is found only when every
 * ancestor's file exists as well, and it attaches the loaded parent to the result. All with "*"
 * lists one folder level in ordinal order. AllSites walks the tree depth first, yielding each site
 * before its descendants, and reads files lazily while the caller enumerates. Save writes the JSON
 * and stamps the dates; Delete removes a whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Elvavex.Config;
using Elvavex.Persistency;

namespace Elvavex.Sites
{
    /// <summary>
    /// The site tree stored under Cms_Data: Sites/{name}/site.json, child sites in
    /// Sites/{parent}/Sites/{child}/site.json. The site's name is its folder's name.
    /// </summary>
    public class SiteManager : ISiteManager, IPersistableService<Site>
    {
        const string SiteFile = "site.json";

        ConfigSerializer serializer;

        public SiteManager(ConfigSerializer serializer)
        {
            this.serializer = serializer;
        }

        /// <summary>
        /// A null site means the top level, {Cms_Data}/Sites.
        /// </summary>
        string getFolder(Site site) => Path.Combine(Environment.Current.CmsDataPhysicalPath, site == null ? "Sites" : site.GetFolder() + "/Sites");

        string readFile(Site site)
        {
            var path = Path.Combine(Environment.Current.CmsDataPhysicalPath, site.GetFolder(), SiteFile);
            // A missing file gives null, which Get treats as a missing site.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public Site Get(Site dummy, bool throwIfNotExist = false)
        {
            Site site = null;
            Site parent = null;
            string json = null;
            // The assignment inside the condition loads the parent recursively. The file is read
            // only when the name is set and either there is no parent or the parent loads.
            if (!string.IsNullOrEmpty(dummy?.Name) && (dummy.Parent == null || (parent = Get(dummy.Parent)) != null))
                json = readFile(dummy);

            if (json != null)
            {
                site = serializer.Deserialize<Site>(json);
                // Init runs before Parent is assigned, so the freshly loaded parent replaces any
                // parent that Init leaves in place.
                site.Init(dummy);
                site.Parent = parent;
            }
            else if (throwIfNotExist)
                throw new Exception($"Site '{dummy?.FullName}' not found.");

            return site;
        }

        /// <summary>
        /// Name "*" lists the children of the filter's Parent (the top sites without one);
        /// any other name gives that one site.
        /// </summary>
        public IEnumerable<Site> All(Site filter)
        {
            if (filter.Name != "*")
            {
                var site = Get(filter);
                return site == null ? Enumerable.Empty<Site>() : new[] { site };
            }

            var dir = new DirectoryInfo(getFolder(filter.Parent));
            if (!dir.Exists) return Enumerable.Empty<Site>();

            // Folders without a site.json drop out, because Get returns null for them. Ordinal
            // order puts uppercase first, so "B" comes before "a". Each child's Get reloads its
            // parent chain from disk.
            return dir.GetDirectories()
                .OrderBy(it => it.Name, StringComparer.Ordinal)
                .Select(it => Get(new Site(filter.Parent, it.Name)))
                .Where(it => it != null)
                .ToList();
        }

        public IEnumerable<Site> All(Expression<Func<Site, bool>> predicate)
        {
            // The result is lazy: folders are read while the caller enumerates, and every
            // enumeration walks the whole tree again.
            return AllSites().Where(predicate.Compile());
        }

        public void Save(Site item)
        {
            var dir = Path.Combine(Environment.Current.CmsDataPhysicalPath, item.GetFolder());
            Directory.CreateDirectory(dir);

            // The creation time is stamped only on the first save; the modification time is
            // stamped on every save.
            if (item.UtcCreationDate == default) item.UtcCreationDate = DateTime.UtcNow;
            item.UtcLastModificationDate = DateTime.UtcNow;
            File.WriteAllText(Path.Combine(dir, SiteFile), serializer.Serialize(item));
            // Cleared after the write, so a write that throws leaves the flag unchanged.
            item.IsDummy = false;
        }

        /// <summary>
        /// Removes the site's folder with all it holds, child sites included.
        /// </summary>
        public void Delete(Site item)
        {
            var dir = Path.Combine(Environment.Current.CmsDataPhysicalPath, item.GetFolder());
            // A missing folder is ignored.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }

        public IEnumerable<Site> AllSites()
        {
            // A Site without a parent lists the top level. Each top site is yielded before its
            // subtree.
            foreach (var site in All(new Site("*")))
            {
                yield return site;
                foreach (var child in allChildren(site))
                    yield return child;
            }
        }

        IEnumerable<Site> allChildren(Site parent)
        {
            foreach (var site in ChildSites(parent))
            {
                yield return site;
                foreach (var child in allChildren(site))
                    yield return child;
            }
        }

        public IEnumerable<Site> ChildSites(Site parent) => All(new Site(parent, "*"));
    }
}
