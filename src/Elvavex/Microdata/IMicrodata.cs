/*
 * Defines the marker interface for page JSON-LD items, several small schema.org entity types, a
 * wrapper that carries arbitrary prebuilt JSON as an item, and two System.Text.Json converters.
 * RawJsonMicrodata holds a JsonElement. RawJsonMicrodataConverter reads any JSON value into that
 * element and writes it back unchanged. SingleOrArrayConverter lets a list property accept either
 * a lone value or an array, and writes a one-element list as a bare value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
	/// <summary>
	/// A schema.org JSON-LD item of a page; FrontHtmlService writes all of them into one @graph.
	/// </summary>
	public interface IMicrodata
	{
	}

	/// <summary>
	/// Decimal holds the coordinate digits exactly as given, without binary floating-point
	/// rounding.
	/// </summary>
	public sealed class GeoCoordinatesJsonLd : JsonLdEntity
	{
		protected override string Type => "GeoCoordinates";

		[System.Text.Json.Serialization.JsonPropertyName("latitude")]
		public decimal? Latitude { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("longitude")]
		public decimal? Longitude { get; set; }
	}

	public sealed class OpeningHoursSpecificationJsonLd : JsonLdEntity
	{
		protected override string Type => "OpeningHoursSpecification";

		[System.Text.Json.Serialization.JsonPropertyName("dayOfWeek")]
		public List<string>? DayOfWeek { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("opens")]
		public string? Opens { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("closes")]
		public string? Closes { get; set; }

		/// <summary>
		/// System.Text.Json writes DateOnly values as yyyy-MM-dd strings.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("validFrom")]
		public DateOnly? ValidFrom { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("validThrough")]
		public DateOnly? ValidThrough { get; set; }
	}

	public sealed class ContactPointJsonLd : JsonLdEntity
	{
		protected override string Type => "ContactPoint";

		[System.Text.Json.Serialization.JsonPropertyName("telephone")]
		public string? Telephone { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("email")]
		public string? Email { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("contactType")]
		public string? ContactType { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("areaServed")]
		public string? AreaServed { get; set; }

		[System.Text.Json.Serialization.JsonPropertyName("availableLanguage")]
		public List<string>? AvailableLanguage { get; set; }
	}

	public sealed class RawJsonMicrodata : IMicrodata
	{
		public JsonElement Value { get; }

		/// <summary>
		/// Stores the element as given, with no Clone, so it stays usable only while the
		/// JsonDocument it came from is alive.
		/// </summary>
		public RawJsonMicrodata(JsonElement value)
		{
			Value = value;
		}

		public RawJsonMicrodata(string json)
		{
			using var doc = JsonDocument.Parse(json);
			// Clone copies the root out of the document, which the using disposes when the
			// constructor returns. Without it, Value would point into released buffers. Invalid
			// JSON throws a JsonException from Parse.
			Value = doc.RootElement.Clone();
		}
	}

	public sealed class RawJsonMicrodataConverter : JsonConverter<RawJsonMicrodata>
	{
		public override RawJsonMicrodata Read(
			ref Utf8JsonReader reader,
			Type typeToConvert,
			JsonSerializerOptions options)
		{
			// ParseValue consumes the whole current value, including nested objects and arrays,
			// and leaves the reader past it, as a converter's Read must.
			using var doc = JsonDocument.ParseValue(ref reader);
			var root = doc.RootElement;

			return new RawJsonMicrodata(root.Clone());
		}

		public override void Write(
			Utf8JsonWriter writer,
			RawJsonMicrodata value,
			JsonSerializerOptions options)
		{
			// Writes the stored element verbatim, so naming policies in the options do not change
			// its property names.
			value.Value.WriteTo(writer);
		}
	}


	public class SingleOrArrayConverter<T>
		: JsonConverter<List<T>>
	{
		public override List<T> Read(
			ref Utf8JsonReader reader,
			Type typeToConvert,
			JsonSerializerOptions options)
		{
			// Array input becomes a list directly; for example, ["a","b"] gives two items.
			if (reader.TokenType == JsonTokenType.StartArray)
			{
				return JsonSerializer.Deserialize<List<T>>(
					ref reader,
					options)!;
			}

			var single = JsonSerializer.Deserialize<T>(
				ref reader,
				options);

			// A lone value is wrapped in a one-item list, so "a" gives ["a"]. A value that
			// deserializes to null gives an empty list rather than a list holding null.
			return single is null
				? new()
				: [single];
		}

		public override void Write(
			Utf8JsonWriter writer,
			List<T> value,
			JsonSerializerOptions options)
		{
			// serialize single element as non-array
			if (value.Count == 1)
			{
				JsonSerializer.Serialize(
					writer,
					value[0],
					options);
			}
			else
			{
				// Empty lists and lists of two or more items stay arrays. An empty list is written
				// as [] and a two-item list as [x,y].
				JsonSerializer.Serialize(
					writer,
					value,
					options);
			}
		}
	}
}
