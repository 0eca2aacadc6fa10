/*
 * A site page stored in a parent hierarchy with its type, URL mode, layout, menu data and dynamic
 * items. GetRelativePath joins the names of the page and its ancestors with '/', rebuilding a
 * missing parent from the full name.
 */
using Elvavex.ComponentModel;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
namespace Elvavex.Web.Models
{
   public class Page : SitePersistableWithParent<Page>
   {
      public Page() { }

      public Page(Site site, string name, Page parentPage) : base(site, name, parentPage) { }

      public Page(Site site, string fullName) : base(site, fullName) { }

      [JsonIgnore]
      public string Name { get { return UUID; } }

      public override string GetRelativePath()
      {
         // A page whose full name ends with its longer-than-nothing UUID gets a parent from the
         // prefix before the delimiter; full name "news" + delimiter + "item" with UUID "item"
         // gives parent "news" and path "news/item". The parent is stored, so this runs once.
         if (Parent == null && UUID != FullName && FullName.EndsWith(UUID))
            Parent = new Page(new Site(SiteName), FullName.Substring(0, FullName.Length - UUID.Length - 1));

         Page parentPage = Parent;
         // A root page yields its Name, or "" when that is null.
         return (parentPage == null ? Name ?? "" : parentPage.GetRelativePath() + "/" + Name);
      }
      protected override Page getParentFromPaths(IEnumerable<string> paths)
      {
         return new Page(new Site(SiteName), string.Join(PathDelimiter, paths));
      }

      public bool IsPublished { get; set; } = true;

      public bool IsRootPage { get; set; } = false;

      /// <summary>
      /// Written to JSON as enum names rather than numbers.
      /// </summary>
      [JsonConverter(typeof(JsonStringEnumConverter))]
      public PageType PageType { get; set; }

      [JsonConverter(typeof(JsonStringEnumConverter))]
      public PageUrlType PageUrlType { get; set; }

      public List<DynamicPageItem> DynamicItems { get; set; } = new List<DynamicPageItem>();

      public string Layout { get; set; }
      public string PageTitle { get; set; }
      public int MenuIndex { get; set; }
      public string MenuTitle { get; set; }
      public HtmlMeta HtmlMeta { get; set; }

      public string RouteUrl { get; set; }
   }
}
