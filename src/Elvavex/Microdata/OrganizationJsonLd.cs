/*
 * A JSON-LD node typed Organization that adds no properties of its own.
 */
namespace Elvavex.Microdata
{
    public class OrganizationJsonLd : JsonLdBase
    {
        protected override string Type => "Organization";
    }
}
