using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
    /// <summary>
    /// A JSON-LD node; its schema.org type is written as "@type".
    /// </summary>
    public abstract class JsonLdEntity : IMicrodata
    {
        protected abstract string Type { get; }

        [JsonPropertyName("@type")]
        [JsonPropertyOrder(-1)]
        public string JsonLdType => Type;
    }
}
