/*
 * Models a schema.org Product with its identifiers, brand, offers, rating and reviews, plus the
 * Offer, AggregateOffer, Rating, AggregateRating and Review entities it nests. Each type overrides
 * Type to name itself and maps its properties to JSON keys through JsonPropertyName. The numeric
 * and date properties on the nested entities are non-nullable, so they hold a default such as 0
 * even when never set.
 */
using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
	public class ProductJsonLd : JsonLdBase
	{
		protected override string Type => "Product";

		[JsonPropertyName("description")]
		public string? Description { get; set; }

		[JsonPropertyName("image")]
		public List<string>? Image { get; set; }

		[JsonPropertyName("sku")]
		public string? Sku { get; set; }

		[JsonPropertyName("mpn")]
		public string? Mpn { get; set; }

		/// <summary>
		/// The generic gtin key and the length-specific gtin8 to gtin14 keys are separate
		/// properties, and any combination of them can be set.
		/// </summary>
		[JsonPropertyName("gtin")]
		public string? Gtin { get; set; }

		[JsonPropertyName("gtin8")]
		public string? Gtin8 { get; set; }

		[JsonPropertyName("gtin12")]
		public string? Gtin12 { get; set; }

		[JsonPropertyName("gtin13")]
		public string? Gtin13 { get; set; }

		[JsonPropertyName("gtin14")]
		public string? Gtin14 { get; set; }

		[JsonPropertyName("brand")]
		public BrandJsonLd? Brand { get; set; }

		/// <summary>
		/// Typed as object, so it accepts an OfferJsonLd, an AggregateOfferJsonLd or a list of
		/// offers. System.Text.Json writes object-typed values by their runtime type, so the
		/// assigned type's own properties appear.
		/// </summary>
		[JsonPropertyName("offers")]
		public object? Offers { get; set; }

		[JsonPropertyName("aggregateRating")]
		public AggregateRatingJsonLd? AggregateRating { get; set; }

		[JsonPropertyName("review")]
		public List<ReviewJsonLd>? Review { get; set; }
	}

	public class OfferJsonLd : JsonLdEntity
	{
		protected override string Type => "Offer";

		[JsonPropertyName("priceCurrency")]
		public string? PriceCurrency { get; set; }

		[JsonPropertyName("price")]
		public decimal Price { get; set; }

		/// <summary>
		/// Non-nullable, so an unset value is DateOnly's default, its minimum date, rather than
		/// being absent.
		/// </summary>
		[JsonPropertyName("priceValidUntil")]
		public DateOnly PriceValidUntil { get; set; }

		[JsonPropertyName("availability")]
		public string? Availability { get; set; }

		[JsonPropertyName("itemCondition")]
		public string? ItemCondition { get; set; }

		[JsonPropertyName("seller")]
		public OrganizationJsonLd? Seller { get; set; }
	}

	public class AggregateOfferJsonLd : JsonLdEntity
	{
		protected override string Type => "AggregateOffer";

		[JsonPropertyName("priceCurrency")]
		public string? PriceCurrency { get; set; }

		[JsonPropertyName("lowPrice")]
		public decimal LowPrice { get; set; }

		[JsonPropertyName("highPrice")]
		public decimal HighPrice { get; set; }

		[JsonPropertyName("offerCount")]
		public int OfferCount { get; set; }

		[JsonPropertyName("offers")]
		public List<OfferJsonLd>? Offers { get; set; }
	}

	public class RatingJsonLd : JsonLdEntity
	{
		protected override string Type => "Rating";

		[JsonPropertyName("ratingValue")]
		public decimal RatingValue { get; set; }

		[JsonPropertyName("bestRating")]
		public decimal BestRating { get; set; }

		[JsonPropertyName("worstRating")]
		public decimal WorstRating { get; set; }
	}

	/// <summary>
	/// Inherits ratingValue, bestRating and worstRating from RatingJsonLd and adds the two counts.
	/// </summary>
	public class AggregateRatingJsonLd : RatingJsonLd
	{
		protected override string Type => "AggregateRating";

		[JsonPropertyName("ratingCount")]
		public int RatingCount { get; set; }

		[JsonPropertyName("reviewCount")]
		public int ReviewCount { get; set; }
	}

	public class ReviewJsonLd : JsonLdEntity
	{
		protected override string Type => "Review";

		[JsonPropertyName("reviewBody")]
		public string? ReviewBody { get; set; }

		/// <summary>
		/// Non-nullable like PriceValidUntil, so an unset review date is DateTimeOffset's default
		/// rather than missing.
		/// </summary>
		[JsonPropertyName("datePublished")]
		public DateTimeOffset DatePublished { get; set; }

		[JsonPropertyName("author")]
		public PersonJsonLd? Author { get; set; }

		[JsonPropertyName("reviewRating")]
		public RatingJsonLd? ReviewRating { get; set; }
	}
}
