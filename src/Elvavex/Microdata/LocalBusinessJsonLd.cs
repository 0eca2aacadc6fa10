/*
 * Models a schema.org LocalBusiness as an extension of OrganizationJsonLd, adding location, hours,
 * price range, images, contact points and rating. It also defines the PostalAddress entity nested
 * under address. Nested entities are typed objects, so each one serializes as its own JSON object
 * inside the business.
 */
using Elvavex.Microdata;
using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
	public class LocalBusinessJsonLd : OrganizationJsonLd
	{
		protected override string Type => "LocalBusiness";

		[JsonPropertyName("address")]
		public PostalAddressJsonLd? Address { get; set; }

		[JsonPropertyName("geo")]
		public GeoCoordinatesJsonLd? Geo { get; set; }

		/// <summary>
		/// A list, so several specifications can be given, for example one for weekdays and one for
		/// weekends.
		/// </summary>
		[JsonPropertyName("openingHoursSpecification")]
		public List<OpeningHoursSpecificationJsonLd>? OpeningHoursSpecification { get; set; }

		[JsonPropertyName("priceRange")]
		public string? PriceRange { get; set; }

		[JsonPropertyName("image")]
		public List<string>? Image { get; set; }

		[JsonPropertyName("contactPoint")]
		public List<ContactPointJsonLd>? ContactPoint { get; set; }

		[JsonPropertyName("aggregateRating")]
		public AggregateRatingJsonLd? AggregateRating { get; set; }
	}

	public sealed class PostalAddressJsonLd : JsonLdEntity
	{
		protected override string Type => "PostalAddress";

		[JsonPropertyName("streetAddress")]
		public string? StreetAddress { get; set; }

		[JsonPropertyName("addressLocality")]
		public string? AddressLocality { get; set; }

		[JsonPropertyName("addressRegion")]
		public string? AddressRegion { get; set; }

		[JsonPropertyName("postalCode")]
		public string? PostalCode { get; set; }

		[JsonPropertyName("addressCountry")]
		public string? AddressCountry { get; set; }
	}
}
