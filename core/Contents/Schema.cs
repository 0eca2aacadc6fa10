/*
 * Holds one content schema: its repository, its name, its columns and its version. The name
 * doubles as the schema's UUID, and Init can fill in a missing repository from a lookup dummy.
 */
using System;
using System.Collections.Generic;
using Elvavex.Persistency;

namespace Elvavex.Contents
{
    /// <summary>
    /// A content type definition in a repository: the table Name, its fields and the version stored
    /// in SchemaInfos.
    /// </summary>
    public class Schema : IPersistable
    {
        public Schema(Repository repository, string name)
        {
            Repository = repository;
            Name = name;
        }

        public Repository Repository { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new schema has no columns rather than null.
        /// </summary>
        public IEnumerable<Column> Columns { get; set; } = new List<Column>();

        public decimal Version { get; set; }

        public string UUID
        {
            get => Name;
            set => Name = value;
        }

        public bool IsDummy { get; set; }

        public DateTime UtcCreationDate { get; set; }

        public DateTime UtcLastModificationDate { get; set; }

        public string UserId { get; set; }

        public void Init(IPersistable dummy)
        {
            // Takes the dummy's repository only when the dummy has one. Otherwise the schema keeps
            // the repository it already holds.
            if (dummy is Schema schema && schema.Repository != null)
                Repository = schema.Repository;
        }
    }
}
