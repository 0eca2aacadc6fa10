/*
 * Maps repositories onto SQLite databases. A repository is identified by its name alone and is
 * found either as a configured connection string or as a .db file in the Databases folder under
 * Cms_Data. Lookups and listings return new Repository objects that carry only the name, so
 * DisplayName and the flags are never read from storage or written to it. Save and Delete reach
 * the database through RepositoryDbContext and the connection string from SqlHelpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Elvavex.Contents;
using Elvavex.Helpers;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Repositories are their databases: a repository exists when its connection string is
    /// configured (ConnectionStrings:{name}) or its database file exists. Saving one creates its
    /// database.
    /// </summary>
    public class RepositoryPersistableService : IPersistableService<Repository>
    {
        public virtual Repository Get(Repository dummy, bool throwIfNotExist = false)
        {
            // An empty name is never looked up. Like a missing repository, it gives null, or the
            // exception when throwIfNotExist is set.
            if (!string.IsNullOrEmpty(dummy.Name) && exists(dummy.Name))
                return new Repository(dummy.Name);
            if (throwIfNotExist)
                throw new Exception($"Repository '{dummy.Name}' not found.");
            return null;
        }

        /// <summary>
        /// All repositories: the configured connection strings and the database files in
        /// {Cms_Data}/Databases.
        /// </summary>
        public virtual IEnumerable<Repository> All(Repository filter)
        {
            var names = new List<string>();
            var configuration = Environment.GetService<IConfiguration>(null, false);
            // Without a configuration, only the database files count.
            if (configuration != null)
                names.AddRange(configuration.GetSection("ConnectionStrings").GetChildren().Select(it => it.Key));
            var folder = Path.Combine(Environment.Current.CmsDataPhysicalPath, "Databases");
            if (Directory.Exists(folder))
                names.AddRange(Directory.GetFiles(folder, "*.db").Select(Path.GetFileNameWithoutExtension));
            // Duplicates are merged case-insensitively, keeping the first spelling. So a
            // connection string "Base" and a file base.db give one repository named "Base". The
            // filter is not used.
            return names.Distinct(StringComparer.OrdinalIgnoreCase).Select(it => new Repository(it)).ToList();
        }

        public virtual IEnumerable<Repository> All(Expression<Func<Repository, bool>> predicate)
        {
            // Lists every repository and filters in memory; the expression is compiled again on
            // each call.
            return All(new Repository("*")).Where(predicate.Compile()).ToList();
        }

        public virtual void Save(Repository item)
        {
            // Only item.Name is used here.
            using (var ctx = RepositoryDbContext.Create(item.Name))
            {
                ctx.InitializeSchema();
            }
        }

        /// <summary>
        /// Deletes the repository's database file.
        /// </summary>
        public virtual void Delete(Repository item)
        {
            var file = new SqliteConnectionStringBuilder(SqlHelpers.GetConnectionString(item.Name)).DataSource;
            // Pooled SQLite connections can keep the file open, so the pools are cleared before
            // deleting. A missing file is left alone.
            SqliteConnection.ClearAllPools();
            if (File.Exists(file))
                File.Delete(file);
        }

        private bool exists(string name)
        {
            // A configured, non-empty connection string counts as existing even when its database
            // file is absent.
            var configured = Environment.GetService<IConfiguration>(null, false)?.GetConnectionString(name);
            if (!string.IsNullOrEmpty(configured))
                return true;
            return File.Exists(new SqliteConnectionStringBuilder(SqlHelpers.GetConnectionString(name)).DataSource);
        }
    }
}
