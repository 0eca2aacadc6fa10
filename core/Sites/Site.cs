using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using Elvavex.Persistency;

namespace Elvavex.Sites
{
    /// <summary>
    /// A web site of the site tree, stored in Cms_Data/Sites/{name}/site.json; child sites sit in
    /// Sites/{parent}/Sites/{child}. FullName joins the names from the root, e.g. "base~cz".
    /// </summary>
    public class Site : IPersistable
    {
        internal const string NameDelimiter = "~";

        public Site() { }

        /// <summary>
        /// A site given by its full name; the parents are built from the name.
        /// </summary>
        public Site(string fullName)
        {
            if (fullName != null && fullName.Contains(NameDelimiter))
            {
                var i = fullName.LastIndexOf(NameDelimiter);
                Parent = new Site(fullName.Substring(0, i));
                Name = fullName.Substring(i + NameDelimiter.Length);
            }
            else
                Name = fullName;
        }

        public Site(Site parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public string Name { get; set; }

        [JsonIgnore]
        public string FullName => Parent == null ? Name : Parent.FullName + NameDelimiter + Name;

        public string DisplayName { get; set; }

        /// <summary>
        /// The name of the data repository of the site.
        /// </summary>
        public string Repository { get; set; }

        /// <summary>
        /// The URL prefix of the site when several sites share a domain.
        /// </summary>
        public string SitePath { get; set; }

        public string Theme { get; set; }

        /// <summary>
        /// The language code of the site, e.g. "cs".
        /// </summary>
        public string Language { get; set; }

        public string[] Domains { get; set; }

        [JsonIgnore]
        public Site Parent { get; set; }

        [JsonIgnore]
        public string UUID { get => FullName; set => Name = value; }

        [JsonIgnore]
        public bool IsDummy { get; set; } = true;

        public DateTime UtcCreationDate { get; set; }

        public DateTime UtcLastModificationDate { get; set; }

        public string UserId { get; set; }

        public void Init(IPersistable dummy)
        {
            IsDummy = false;
            if (dummy is Site site)
            {
                Name = site.Name;
                Parent = site.Parent;
            }
        }

        public string GetTitle() => string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;

        /// <summary>
        /// URLs of the .js files in the site's Scripts folder, plus those of the parent sites that
        /// the site does not replace with a file of the same name.
        /// </summary>
        public IEnumerable<string> GetScripts()
        {
            var scripts = new List<string>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var site = this; site != null; site = site.Parent)
            {
                var dir = new DirectoryInfo(Path.Combine(Environment.Current.CmsDataPhysicalPath, site.GetFolder(), "Scripts"));
                if (!dir.Exists) continue;

                var files = dir.GetFiles("*.js").OrderBy(it => it.Name, StringComparer.Ordinal).Where(it => names.Add(it.Name));
                scripts.InsertRange(0, files.Select(it => "/Cms_Data/" + site.GetFolder() + "/Scripts/" + it.Name));
            }
            return scripts;
        }

        /// <summary>
        /// The site's folder relative to Cms_Data, e.g. "Sites/base/Sites/cz".
        /// </summary>
        internal string GetFolder() => (Parent == null ? "" : Parent.GetFolder() + "/") + "Sites/" + Name;

        public override string ToString() => FullName;
    }
}
