/*
 * Describes a repository by its name alone. The name doubles as its UUID, and DisplayName starts
 * out equal to it.
 */
using System;
using Elvavex.Persistency;

namespace Elvavex.Contents
{
    /// <summary>
    /// A data repository: one database, named by Name (see SqlHelpers.GetConnectionString).
    /// </summary>
    public class Repository : IPersistable
    {
        public Repository(string name)
        {
            Name = name;
            DisplayName = name;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool EnableBroadcasting { get; set; }

        public bool EnableVersioning { get; set; }

        public string UUID
        {
            // Setting UUID renames the repository, because both properties share Name.
            get => Name;
            set => Name = value;
        }

        public bool IsDummy { get; set; }

        public DateTime UtcCreationDate { get; set; }

        public DateTime UtcLastModificationDate { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Nothing is copied from the dummy.
        /// </summary>
        public void Init(IPersistable dummy)
        {
        }
    }
}
