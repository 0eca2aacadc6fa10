/*
 * Models a schema.org Article as nullable properties, each mapped by JsonPropertyName to the
 * camel-case key that System.Text.Json writes. BlogPostingJsonLd inherits every property and
 * overrides only the type name.
 */
using System.Text.Json.Serialization;

namespace Elvavex.Microdata
{
	public class ArticleJsonLd : JsonLdBase
	{
		protected override string Type => "Article";

		[JsonPropertyName("headline")]
		public string? Headline { get; set; }

		[JsonPropertyName("description")]
		public string? Description { get; set; }

		[JsonPropertyName("image")]
		public List<string>? Image { get; set; }

		[JsonPropertyName("datePublished")]
		public DateTimeOffset? DatePublished { get; set; }

		[JsonPropertyName("dateModified")]
		public DateTimeOffset? DateModified { get; set; }

		/// <summary>
		/// Author and Publisher share AuthorJsonLd, so a publisher has the same shape as an author.
		/// </summary>
		[JsonPropertyName("author")]
		public AuthorJsonLd? Author { get; set; }

		[JsonPropertyName("publisher")]
		public AuthorJsonLd? Publisher { get; set; }

		[JsonPropertyName("mainEntityOfPage")]
		public string? MainEntityOfPage { get; set; }

		[JsonPropertyName("articleSection")]
		public string? ArticleSection { get; set; }

		[JsonPropertyName("keywords")]
		public string? Keywords { get; set; }
	}

	public class BlogPostingJsonLd : ArticleJsonLd
	{
		protected override string Type => "BlogPosting";
	}
}
