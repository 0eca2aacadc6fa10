/*
 * Describes a JSON-LD BreadcrumbList; its breadcrumb items are written under the itemListElement
 * property.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
    public class BreadcrumbListJsonLd : JsonLdBase
    {
        protected override string Type => "BreadcrumbList";

        [JsonPropertyName("itemListElement")]
        public List<BreadcrumbListItemJsonLd> ItemListElement { get; set; }
    }
}
