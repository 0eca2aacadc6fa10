using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Elvavex.Contents;

namespace Elvavex.Persistency
{
    /// <summary>
    /// Where the schema definitions of content types are embedded: a resource named
    /// {resourcePrefix}{SchemaName}.json in the assembly, holding
    /// { "Name": "...", "Columns": [ { "Name": "...", "DataType": "String", "Order": 1 }, ... ] }.
    /// </summary>
    public class SchemaResourceOptions
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };

        private List<(Assembly Assembly, string Prefix, int Version)> resources = new List<(Assembly, string, int)>();

        /// <summary>
        /// Registers the schema files of an assembly; version is the schema version they define.
        /// </summary>
        public void Add(Assembly assembly, string resourcePrefix, int version)
        {
            resources.Add((assembly, resourcePrefix, version));
        }

        /// <summary>
        /// The columns of the schema's file (the last registration that has one), or null.
        /// </summary>
        internal List<Column> GetColumns(string schemaName, out int version)
        {
            foreach (var resource in Enumerable.Reverse(resources))
            {
                using (var stream = resource.Assembly.GetManifestResourceStream(resource.Prefix + schemaName + ".json"))
                {
                    if (stream == null)
                        continue;
                    using (var doc = JsonDocument.Parse(stream))
                    {
                        version = resource.Version;
                        return doc.RootElement.GetProperty("Columns").Deserialize<List<Column>>(jsonOptions);
                    }
                }
            }
            version = 0;
            return null;
        }
    }
}
