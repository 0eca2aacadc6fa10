using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
    /// <summary>
    /// One breadcrumb: its 1-based position, the page title and the page URL.
    /// </summary>
    public class BreadcrumbListItemJsonLd : JsonLdEntity
    {
        protected override string Type => "ListItem";

        [JsonPropertyName("position")]
        public int Position { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("item")]
        public string Item { get; set; }
    }
}
