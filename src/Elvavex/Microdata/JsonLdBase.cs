using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
    /// <summary>
    /// A top-level node of the page's @graph, with its name and URL.
    /// </summary>
    public abstract class JsonLdBase : JsonLdEntity
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("url")]
        public string Url { get; set; }
    }
}
