using System;
using System.Text.Json.Serialization;
using Elvavex.Helpers;
using Elvavex.Persistency;

namespace Elvavex.Sites
{
    /// <summary>
    /// A record owned by a site. A child site sees the items of its parent sites unless it holds
    /// its own (localized) copy; an inherited item has IsLocalized false and OriginalSite naming
    /// the site that holds it.
    /// </summary>
    public abstract class SitePersistableBase : ISitePersistable
    {
        protected SitePersistableBase() { }

        protected SitePersistableBase(Site site, string name)
        {
            SiteName = site?.FullName;
            UUID = name;
        }

        public virtual string UUID { get; set; }

        /// <summary>
        /// The full name of the site the item was asked for.
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// The full name of the site that holds an inherited item.
        /// </summary>
        public string OriginalSite { get; set; }

        /// <summary>
        /// True when the item is stored in its own site, not inherited.
        /// </summary>
        public bool IsLocalized { get; set; }

        [JsonIgnore]
        public bool IsDummy { get; set; } = true;

        public DateTime UtcCreationDate { get; set; }

        public DateTime UtcLastModificationDate { get; set; }

        public string UserId { get; set; }

        public virtual void Init(IPersistable dummy)
        {
            IsDummy = false;
            if (dummy is ISitePersistable sp) SiteName = sp.SiteName;
        }

        /// <summary>
        /// The item's path among the items of its site: its name, or the path of names for
        /// hierarchical items.
        /// </summary>
        public virtual string GetRelativePath() => UUID;

        /// <summary>
        /// The full name of the site whose folder holds the item.
        /// </summary>
        internal string GetStoreSite() => !IsLocalized && !string.IsNullOrEmpty(OriginalSite) ? OriginalSite : SiteName;

        /// <summary>
        /// The data file (e.g. the Razor view) as an app-relative path, "/Cms_Data/Sites/...".
        /// </summary>
        public string GetRelativeDataPath() => PersistableHelper.GetFileService(this).GetRelativeDataFilePath(this);

        /// <summary>
        /// The physical path of the data file.
        /// </summary>
        public string GetDataFilePath() => PersistableHelper.GetFileService(this).GetDataFilePath(this);

        /// <summary>
        /// The folder of the item's json file as an app-relative path, "/Cms_Data/Sites/...".
        /// </summary>
        public string GetRelativeDirectory() => PersistableHelper.GetFileService(this).GetRelativeDirectory(this);
    }
}
