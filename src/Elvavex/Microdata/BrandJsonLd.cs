/*
 * Serializes a brand as a JSON-LD entity of type Brand with a name.
 */
using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
    public class BrandJsonLd : JsonLdEntity
    {
        protected override string Type => "Brand";

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
