using System;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Helpers;
using Elvavex.Services;
using Elvavex.Services.CodeGenerator;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.ValueGeneration;

namespace Elvavex.Contents
{
    /// <summary>
    /// The EF Core context of one repository (a SQLite database, see SqlHelpers.GetConnectionString).
    /// Its model has the SchemaInfos table and an entity per registered content type (every
    /// ContentBase service, e.g. from AddContentWithDefaults&lt;T&gt;), mapped to a table named after
    /// the type's schema. The first Create of a repository in the process creates the missing tables
    /// and columns of all registered content types and runs the ISchemaConfigureService services.
    /// </summary>
    public class RepositoryDbContext : DbContext
    {
        private static readonly object initLock = new object();
        private static readonly HashSet<string> initialized = new HashSet<string>();
        private static readonly HashSet<string> initializing = new HashSet<string>();

        private readonly string connectionString;
        private readonly Type[] contentTypes;

        public string RepositoryName { get; }

        /// <summary>
        /// The registered content types; the model is cached per distinct set.
        /// </summary>
        internal string ModelKey { get; }

        public DbSet<SchemaDbInfo> SchemaInfos { get; set; }

        protected RepositoryDbContext(string repositoryName, string connectionString, Type[] contentTypes)
        {
            RepositoryName = repositoryName;
            this.connectionString = connectionString;
            this.contentTypes = contentTypes;
            ModelKey = string.Join(";", contentTypes.Select(it => it.AssemblyQualifiedName));
        }

        public static RepositoryDbContext Create(string repositoryName)
        {
            var ctx = new RepositoryDbContext(repositoryName, SqlHelpers.GetConnectionString(repositoryName), GetContentTypes());
            // Loaded rows belong to this repository.
            ctx.ChangeTracker.Tracked += (sender, e) =>
            {
                if (e.FromQuery && e.Entry.Entity is ContentBase content)
                    content.Repository = repositoryName;
            };
            ctx.initializeRepository();
            return ctx;
        }

        /// <summary>
        /// The types of all services registered as ContentBase.
        /// </summary>
        internal static Type[] GetContentTypes()
        {
            var contents = (IEnumerable<ContentBase>)Environment.GetService(typeof(IEnumerable<ContentBase>), null, false);
            return contents?.Select(it => it.GetType()).Distinct().OrderBy(it => it.FullName).ToArray() ?? Type.EmptyTypes;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(connectionString);
            optionsBuilder.ReplaceService<IModelCacheKeyFactory, RepositoryModelCacheKeyFactory>();
            // Command interceptors registered by the host (e.g. a SQL dialect adapter) apply here too.
            var interceptors = (IEnumerable<IInterceptor>)Environment.GetService(typeof(IEnumerable<IInterceptor>), null, false);
            if (interceptors != null && interceptors.Any())
                optionsBuilder.AddInterceptors(interceptors);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SchemaDbInfo>(b =>
            {
                b.ToTable("SchemaInfos");
                b.HasKey(it => it.Name);
            });

            foreach (var type in contentTypes)
            {
                var b = modelBuilder.Entity(type);
                // A type derived from another registered type shares its table (TPH).
                if (contentTypes.Any(it => type.IsSubclassOf(it)))
                    continue;
                b.ToTable(ContentHelper.GetSchemaName(type));
                b.HasKey(nameof(ContentBase.UUID));
                // Rows added straight to a set (Set<T>().Add) get a UUID like Save gives them.
                b.Property<string>(nameof(ContentBase.UUID)).HasValueGenerator<StringValueGenerator>();
                b.Property<string>(nameof(ContentBase.DynamicValues));
            }
        }

        private void initializeRepository()
        {
            lock (initLock)
            {
                if (initialized.Contains(connectionString) || initializing.Contains(connectionString))
                    return;
                initializing.Add(connectionString);
                try
                {
                    InitializeSchema();
                    var repositoryService = Environment.GetService<RepositoryService>(null, false);
                    if (repositoryService != null)
                    {
                        foreach (var type in contentTypes.Where(type => !contentTypes.Any(it => type.IsSubclassOf(it))))
                            repositoryService.CheckSchema(type, RepositoryName, true);
                    }
                    var configureServices = Environment.GetService<IEnumerable<ISchemaConfigureService>>(null, false);
                    if (configureServices != null)
                    {
                        foreach (var configure in configureServices)
                            configure.Configure(RepositoryName);
                    }
                    initialized.Add(connectionString);
                }
                finally
                {
                    initializing.Remove(connectionString);
                }
            }
        }

        /// <summary>
        /// Creates the SchemaInfos table when it is missing.
        /// </summary>
        public void InitializeSchema()
        {
            ensureTable(Model.FindEntityType(typeof(SchemaDbInfo)));
        }

        /// <summary>
        /// Creates the schema's table, or adds its missing columns, and records the schema in
        /// SchemaInfos (with schema.Version) when it is not there.
        /// </summary>
        public void InitializeSchema(Schema schema)
        {
            var entityType = findContentEntityType(schema.Name);
            if (entityType == null)
                throw new Exception($"No content type with schema '{schema.Name}' is registered.");

            InitializeSchema();
            ensureTable(entityType);
            if (SchemaInfos.Find(schema.Name) == null)
            {
                SchemaInfos.Add(new SchemaDbInfo { Name = schema.Name, Version = schema.Version });
                SaveChanges();
            }
        }

        /// <summary>
        /// Drops the schema's table and removes it from SchemaInfos.
        /// </summary>
        internal void DropSchema(Schema schema)
        {
            var sql = this.GetService<ISqlGenerationHelper>();
            Database.ExecuteSqlRaw("DROP TABLE IF EXISTS " + sql.DelimitIdentifier(schema.Name));
            var info = SchemaInfos.Find(schema.Name);
            if (info != null)
            {
                SchemaInfos.Remove(info);
                SaveChanges();
            }
        }

        private IEntityType findContentEntityType(string schemaName)
        {
            return Model.GetEntityTypes().FirstOrDefault(it => it.BaseType == null && typeof(ContentBase).IsAssignableFrom(it.ClrType) && it.GetTableName() == schemaName);
        }

        private void ensureTable(IEntityType entityType)
        {
            var table = Model.GetRelationalModel().FindTable(entityType.GetTableName(), entityType.GetSchema());
            var sql = this.GetService<ISqlGenerationHelper>();
            var existing = Database.SqlQuery<string>($"SELECT name AS Value FROM pragma_table_info({table.Name})").ToList();

            if (existing.Count == 0)
            {
                var columns = table.Columns.Select(it => columnDefinition(sql, it, false)).ToList();
                columns.Add("CONSTRAINT " + sql.DelimitIdentifier("PK_" + table.Name) + " PRIMARY KEY (" + string.Join(", ", table.PrimaryKey.Columns.Select(it => sql.DelimitIdentifier(it.Name))) + ")");
                Database.ExecuteSqlRaw("CREATE TABLE " + sql.DelimitIdentifier(table.Name) + " (" + string.Join(", ", columns) + ")");
                return;
            }

            foreach (var column in table.Columns.Where(it => !existing.Contains(it.Name, StringComparer.OrdinalIgnoreCase)))
                Database.ExecuteSqlRaw("ALTER TABLE " + sql.DelimitIdentifier(table.Name) + " ADD " + columnDefinition(sql, column, true));
        }

        /// <summary>
        /// A column added to existing rows gets the CLR default of its type when it is NOT NULL.
        /// </summary>
        private static string columnDefinition(ISqlGenerationHelper sql, IColumn column, bool adding)
        {
            var definition = sql.DelimitIdentifier(column.Name) + " " + column.StoreType;
            if (column.IsNullable)
                return definition + " NULL";
            definition += " NOT NULL";
            if (adding)
            {
                var mapping = column.PropertyMappings.First();
                var clrType = mapping.Property.ClrType;
                var defaultValue = clrType == typeof(string) ? "" : Activator.CreateInstance(clrType);
                definition += " DEFAULT " + mapping.TypeMapping.GenerateSqlLiteral(defaultValue);
            }
            return definition;
        }

        /// <summary>
        /// Inserts or updates the entity. Content gets a UUID when it has none, its creation and
        /// modification times (UTC) and this repository's name.
        /// </summary>
        public void Save(object entity)
        {
            if (entity is ContentBase content)
            {
                var now = DateTime.UtcNow;
                if (string.IsNullOrEmpty(content.UUID))
                    content.UUID = Guid.NewGuid().ToString();
                if (content.UtcCreationDate == default)
                    content.UtcCreationDate = now;
                content.UtcLastModificationDate = now;
                content.Repository = RepositoryName;
                content.IsDummy = false;
            }

            var entry = Entry(entity);
            if (entry.State == EntityState.Detached)
            {
                if (entry.GetDatabaseValues() == null)
                    Add(entity);
                else
                    Update(entity);
            }
            SaveChanges();
        }

        /// <summary>
        /// The content row of the schema with the UUID, or null.
        /// </summary>
        public object GetContent(string schemaName, string uuid)
        {
            var entityType = findContentEntityType(schemaName);
            return entityType == null ? null : Find(entityType.ClrType, uuid);
        }

        public T GetByUUID<T>(string uuid) where T : ContentBase
        {
            return Set<T>().FirstOrDefault(it => it.UUID == uuid);
        }
    }
}
