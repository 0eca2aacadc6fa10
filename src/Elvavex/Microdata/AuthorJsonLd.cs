using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
    public class AuthorJsonLd : JsonLdEntity
    {
        protected override string Type => "Person";

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
