/*
 * Lists and changes the content schemas stored in a repository database, using the repository
 * named "base" when none is given. A schema is reported only when a SchemaInfos row carries the
 * schema name of a registered content type. RepositoryService builds the schema from that type,
 * and the row then supplies its version. Save and Delete hand the schema to RepositoryDbContext,
 * which changes the tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Elvavex.Contents;
using Elvavex.Services;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Schemas of registered content types recorded in a repository's SchemaInfos table.
    /// </summary>
    public class RepositorySchemaPersistableService : IPersistableService<Schema>
    {
        private RepositoryService repositoryService;

        public RepositorySchemaPersistableService(RepositoryService repositoryService)
        {
            this.repositoryService = repositoryService;
        }

        public virtual Schema Get(Schema dummy, bool throwIfNotExist = false)
        {
            var repository = dummy.Repository ?? new Repository("base");
            // Loads every schema of the repository and compares names with ==, so the match is
            // case-sensitive.
            var schema = All(new Schema(repository, "*")).FirstOrDefault(it => it.Name == dummy.Name);
            if (schema == null && throwIfNotExist)
                throw new Exception($"Schema '{dummy.Name}' not found in repository '{repository.Name}'.");
            return schema;
        }

        /// <summary>
        /// The schemas of the filter's repository.
        /// </summary>
        public virtual IEnumerable<Schema> All(Schema filter)
        {
            var repository = filter.Repository ?? new Repository("base");
            // Loaded before the context opens. Each row is matched to a type through
            // ContentHelper.GetSchemaName.
            var contentTypes = RepositoryDbContext.GetContentTypes();
            using (var ctx = RepositoryDbContext.Create(repository.Name))
            {
                var result = new List<Schema>();
                // ToList reads all the rows up front, and result is complete before the context is
                // disposed, so callers never hold a deferred query.
                foreach (var info in ctx.SchemaInfos.ToList())
                {
                    var type = contentTypes.FirstOrDefault(it => ContentHelper.GetSchemaName(it) == info.Name);
                    // A row whose content type is no longer registered is skipped, not reported.
                    if (type == null)
                        continue;
                    var schema = repositoryService.GetSchema(type, repository);
                    // The version comes from the row and replaces whatever GetSchema set; IsDummy
                    // is then cleared.
                    schema.Version = info.Version;
                    schema.IsDummy = false;
                    result.Add(schema);
                }
                return result;
            }
        }

        public virtual IEnumerable<Schema> All(Expression<Func<Schema, bool>> predicate)
        {
            // Always reads the base repository, so a predicate cannot select another one.
            return All(new Schema(new Repository("base"), "*")).Where(predicate.Compile()).ToList();
        }

        /// <summary>
        /// Creates the schema's table or its missing columns.
        /// </summary>
        public virtual void Save(Schema item)
        {
            using (var ctx = RepositoryDbContext.Create(item.Repository?.Name ?? "base"))
            {
                ctx.InitializeSchema(item);
            }
        }

        /// <summary>
        /// Drops the schema's table and its SchemaInfos row.
        /// </summary>
        public virtual void Delete(Schema item)
        {
            using (var ctx = RepositoryDbContext.Create(item.Repository?.Name ?? "base"))
            {
                ctx.DropSchema(item);
            }
        }
    }
}
