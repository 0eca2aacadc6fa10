using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using Elvavex.Contents;
using Elvavex.Persistency;
using Microsoft.Extensions.Options;

namespace Elvavex.Services
{
    /// <summary>
    /// Creates and upgrades the schemas (tables) of content types in repositories.
    /// </summary>
    public class RepositoryService
    {
        private SchemaResourceOptions resourceOptions;
        private IDatabaseHelper databaseHelper;

        public RepositoryService(IOptions<SchemaResourceOptions> resourceOptions, IDatabaseHelper databaseHelper)
        {
            this.resourceOptions = resourceOptions.Value;
            this.databaseHelper = databaseHelper;
        }

        public Schema CheckSchema<T>(string repositoryName, bool create) where T : ContentBase
        {
            return CheckSchema(typeof(T), repositoryName, create);
        }

        /// <summary>
        /// Adds the missing columns of the content type's table and applies the schema's upgrade
        /// steps from its stored version. A schema not yet in the repository is created only when
        /// create is true; otherwise the result is null.
        /// </summary>
        public Schema CheckSchema(Type contentType, string repositoryName, bool create)
        {
            var schema = GetSchema(contentType, new Repository(repositoryName));
            using (var ctx = RepositoryDbContext.Create(repositoryName))
            {
                ctx.InitializeSchema();
                if (ctx.SchemaInfos.Find(schema.Name) == null && !create)
                    return null;

                ctx.InitializeSchema(schema);
                var info = ctx.SchemaInfos.Find(schema.Name);
                foreach (var upgrade in databaseHelper.GetSchemaUpgrades(schema.Name))
                {
                    if (info.Version == upgrade.FromVersion)
                    {
                        upgrade.Upgrade(ctx, schema);
                        info.Version = upgrade.ToVersion;
                    }
                }
                ctx.SaveChanges();
                schema.Version = info.Version;
                schema.IsDummy = false;
                return schema;
            }
        }

        /// <summary>
        /// The schema definition of a content type: the columns of its embedded schema file, then
        /// the type's own mapped properties the file does not list. The version is the one the file
        /// was registered with (0 without a file).
        /// </summary>
        public Schema GetSchema(Type contentType, Repository repository)
        {
            var schema = new Schema(repository, ContentHelper.GetSchemaName(contentType));
            var columns = resourceOptions.GetColumns(schema.Name, out var version) ?? new List<Column>();
            var order = columns.Count == 0 ? 0 : columns.Max(it => it.Order);
            var properties = contentType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(it => it.DeclaringType != typeof(ContentBase) && it.CanRead && it.CanWrite && it.GetCustomAttribute<NotMappedAttribute>() == null);
            foreach (var property in properties)
            {
                if (!columns.Any(it => it.Name == property.Name))
                    columns.Add(new Column { Name = property.Name, Order = ++order, DataType = DataTypeHelper.GetDataType(property.PropertyType) });
            }
            schema.Columns = columns;
            schema.Version = version;
            return schema;
        }
    }
}
