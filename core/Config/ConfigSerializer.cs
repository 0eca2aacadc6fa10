/*
 * Converts config objects to and from indented JSON through one shared options instance. Reading
 * ignores the case of property names, skips comments and accepts trailing commas.
 */
using System.Text.Json;

namespace Elvavex.Config
{
    /// <summary>
    /// Reads and writes the JSON config files of Cms_Data.
    /// </summary>
    public class ConfigSerializer
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        /// <summary>
        /// Serializes by the runtime type, so the properties of a derived class are written even
        /// when it is passed as a base type; a null item throws at GetType.
        /// </summary>
        public string Serialize(object item) => JsonSerializer.Serialize(item, item.GetType(), options);

        public T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
