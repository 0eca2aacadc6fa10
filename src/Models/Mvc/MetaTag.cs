/*
 * Describes one head element as a tag name, key attribute and value attribute plus the key and
 * value; by default it is a meta element with property and content attributes.
 */
namespace Elvavex.Web.Models.Mvc
{
   public class MetaTag
   {
      /// <summary>
      /// Nazev HTML elementu ;meta, meta_prop, og:meta, fb:
      /// </summary>
      public string TagName { get; set; } = "meta";
      /// <summary>
      /// Nazev property
      /// </summary>
      public string KeyAttribute { get; set; } = "property";
      /// <summary>
      /// Nazev content atributu
      /// </summary>
      public string ValueAttribute { get; set; } = "content";
      public string Key { get; set; }
      public string Value { get; set; }
      public bool Enabled { get; set; } = true;
      public bool ConvertValueToAbsoluteUrl { get; set; } = false;

      public MetaTag() { }
      /// <summary>
      /// Keeps the meta/property/content defaults; FrontSeo.GetMetaTags builds tags from typed
      /// lines this way.
      /// </summary>
      public MetaTag(string key, string value)
      {
         Key = key;
         Value = value;
      }
      public MetaTag(string key, string value, bool convertValueToAbsoluteUrl)
          : this(key, value)
      {
         ConvertValueToAbsoluteUrl = convertValueToAbsoluteUrl;
      }

      /// <summary>
      /// Chains through the shorter constructors, so key, value and the URL flag are set before the
      /// element and attribute names.
      /// </summary>
      public MetaTag(string tagName, string keyAttribute, string valueAttribute, string key, string value, bool convertValueToAbsoluteUrl)
          : this(key, value, convertValueToAbsoluteUrl)
      {
         TagName = tagName;
         KeyAttribute = keyAttribute;
         ValueAttribute = valueAttribute;
      }
   }
}
