using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Elvavex.Helpers;

namespace Elvavex.Sites
{
    /// <summary>
    /// A hierarchical site item (a page): FullName is the path of names from the top item,
    /// joined by PathDelimiter, e.g. "news/2024".
    /// </summary>
    public abstract class SitePersistableWithParent<T> : SitePersistableBase where T : SitePersistableWithParent<T>
    {
        string fullName;

        protected SitePersistableWithParent() { }

        protected SitePersistableWithParent(Site site, string name, T parent) : base(site, name)
        {
            Parent = parent;
            FullName = parent == null ? name : CombineFullName(parent.FullName, name);
        }

        /// <summary>
        /// The item given by its full name; UUID is the last name and Parent is built from the
        /// names before it.
        /// </summary>
        protected SitePersistableWithParent(Site site, string fullName) : base(site, fullName)
        {
            FullName = fullName;
            if (fullName == null) return;

            var paths = fullName.Split(PathDelimiter);
            UUID = paths.Last();
            if (paths.Length > 1)
                Parent = getParentFromPaths(paths.Take(paths.Length - 1));
        }

        T parent;

        /// <summary>
        /// The parent item. An item read from storage gets the stored parent named by its
        /// FullName when first asked.
        /// </summary>
        [JsonIgnore]
        public T Parent
        {
            get
            {
                if (parent == null && fullName != null && UUID != null && fullName.EndsWith(PathDelimiter + UUID))
                {
                    var dummy = getParentFromPaths(fullName.Substring(0, fullName.Length - UUID.Length - PathDelimiter.Length).Split(PathDelimiter));
                    parent = dummy.AsActual() ?? dummy;
                }
                return parent;
            }
            set => parent = value;
        }

        /// <summary>
        /// A top item without a stored full name has its own name as the full name.
        /// </summary>
        public string FullName { get => fullName ?? UUID; set => fullName = value; }

        [JsonIgnore]
        public virtual string PathDelimiter => "/";

        public override string GetRelativePath() => CombineFullName(GetRelativePaths().ToArray());

        /// <summary>
        /// The parent item given by the names of its path.
        /// </summary>
        protected abstract T getParentFromPaths(IEnumerable<string> paths);

        /// <summary>
        /// The names from the top item down to this one (the parent's come from Parent, which an
        /// item read from storage takes from its FullName).
        /// </summary>
        public IEnumerable<string> GetRelativePaths()
        {
            var paths = Parent != null ? Parent.GetRelativePaths().ToList() : new List<string>();
            paths.Add(UUID);
            return paths;
        }

        public void SetFullName()
        {
            FullName = CombineFullName(GetRelativePaths().ToArray());
        }

        public string CombineFullName(params string[] parts)
        {
            return string.Join(PathDelimiter, parts.Where(it => !string.IsNullOrEmpty(it)));
        }

        /// <summary>
        /// A shallow copy.
        /// </summary>
        public T Clone()
        {
            return (T)MemberwiseClone();
        }
    }
}
