using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using Elvavex.Helpers;
using Elvavex.Persistency;

namespace Elvavex.Contents
{
    /// <summary>
    /// A content row of a repository schema. The public read/write properties of a subclass are the
    /// columns of the schema's table; values of schema fields without a property (dynamic fields) are
    /// kept in the DynamicValues column as JSON.
    /// </summary>
    public abstract class ContentBase : IPersistable
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();

        protected ContentBase(string schemaName)
        {
            SchemaName = schemaName;
        }

        public virtual string UUID { get; set; }

        /// <summary>
        /// The repository (database) of the row; set by RepositoryDbContext when the row is loaded or
        /// saved.
        /// </summary>
        [NotMapped]
        public string Repository { get; set; }

        [NotMapped]
        public string SchemaName { get; }

        public string FolderName { get; set; }

        public string ParentFolder { get; set; }

        public string ParentUUID { get; set; }

        public bool? Published { get; set; }

        public virtual int Priority => 0;

        [NotMapped]
        public bool IsDummy { get; set; }

        public DateTime UtcCreationDate { get; set; }

        public DateTime UtcLastModificationDate { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// The dynamic field values as JSON (mapped by RepositoryDbContext).
        /// </summary>
        internal string DynamicValues
        {
            get => values.Count == 0 ? null : JsonSerializer.Serialize(values);
            set => values = string.IsNullOrEmpty(value) ? new Dictionary<string, object>() : JsonSerializer.Deserialize<Dictionary<string, object>>(value);
        }

        public virtual void Init(IPersistable dummy)
        {
            if (dummy is ContentBase content && !string.IsNullOrEmpty(content.Repository))
                Repository = content.Repository;
        }

        /// <summary>
        /// The value of a property, or of a dynamic field when no property has that name.
        /// </summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            var prop = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            object value;
            if (prop != null)
                value = prop.GetValue(this);
            else if (!values.TryGetValue(name, out value))
                return defaultValue;

            return value == null ? defaultValue : value.ChangeType<T>();
        }

        /// <summary>
        /// Sets a property, or a dynamic field when no writable property has that name.
        /// </summary>
        public void SetValue(string name, object value)
        {
            var prop = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.CanWrite)
                prop.SetValue(this, ReflectionHelper.ChangeType(value, prop.PropertyType));
            else
                values[name] = value;
        }

        /// <summary>
        /// Saves the row into its Repository ("base" when not set).
        /// </summary>
        public void Save()
        {
            using (var ctx = RepositoryDbContext.Create(Repository ?? "base"))
            {
                ctx.Save(this);
            }
        }

        /// <summary>
        /// The text of a field stored in a file (see SetFile); a value that names no stored file is
        /// returned as it is.
        /// </summary>
        public string GetFileText<TC>(Expression<Func<TC, string>> field)
        {
            var value = (string)getFieldProperty(field).GetValue(this);
            if (string.IsNullOrEmpty(value))
                return value;
            var path = ContentHelper.MapContentFilePath(value);
            return path != null && File.Exists(path) ? File.ReadAllText(path) : value;
        }

        /// <summary>
        /// Writes the data to a file of this row
        /// (Cms_Data/Contents/{repository}/Schemas/{schema}/{UUID}/~contents/{fileName}) and sets the
        /// field to the file's virtual path. A row without UUID gets one here.
        /// </summary>
        public void SetFile<TC>(Expression<Func<TC, object>> field, Stream data, string fileName)
        {
            if (string.IsNullOrEmpty(UUID))
                UUID = Guid.NewGuid().ToString();
            var virtualPath = "/Cms_Data/Contents/" + (Repository ?? "base") + "/Schemas/" + SchemaName + "/" + UUID + "/~contents/" + fileName;
            IOHelper.SaveToFile(data, ContentHelper.MapContentFilePath(virtualPath), true);
            getFieldProperty(field).SetValue(this, virtualPath);
        }

        private PropertyInfo getFieldProperty(LambdaExpression field)
        {
            return GetType().GetProperty(ReflectionHelper.GetPropertyName(field), BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// A new instance of the concrete type registered for T (T itself when none is registered).
        /// </summary>
        public static T Create<T>()
        {
            var item = Environment.GetService(typeof(T), null, false);
            return item != null ? (T)item : Activator.CreateInstance<T>();
        }
    }
}
