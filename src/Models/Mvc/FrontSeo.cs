/*
 * Gathers a page's SEO output: computed title, description, keywords, meta tags and microdata,
 * optionally overridden by an edited Seo item. Create loads that item and its owning model from a
 * repository; the Get methods prefer the Seo values and fall back to the computed ones, and
 * GetMetaTags merges lines typed into the Seo item over the collected tags.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Elvavex.Microdata;

namespace Elvavex.Web.Models.Mvc
{
   public class FrontSeo
   {
      public List<MetaTag> MetaTags { get; protected set; } = new List<MetaTag>();
      public List<IMicrodata> Microdata { get; protected set; } = [];
      public string HtmlTitle { get; set; }
      public string Author { get; set; }
      public string Canonical { get; set; }
      public string HtmlDescription { get; set; }
      public string Keywords { get; set; }
      public string TitleSuffix { get; set; }
      public bool RenderOGTags { get; set; } = true;
      public object SetterModel { get; set; }
      public Seo SeoContent { get; internal set; }
      public MetaTag AddMeta(string key, string value, bool replace = true, string keyName = null)
      {
         // Keys match case-sensitively and only the first tag with the key is considered.
         var item = MetaTags.FirstOrDefault((it) => it.Key == key);
         if (item == null)
         {
            item = new MetaTag(key, value);
            if (!string.IsNullOrEmpty(keyName))
               item.KeyAttribute = keyName;

            MetaTags.Add(item);
         }
         else
         {
            // An existing tag keeps its KeyAttribute, since keyName applies only to new tags;
            // AddMeta("robots","a") then AddMeta("robots","b",false) leaves "a".
            if (replace) item.Value = value;
         }
         return item;
      }

      /// <summary>
      /// Without SeoContent the computed HtmlTitle is returned; otherwise the Seo title goes
      /// through IsNullOrEmpty with HtmlTitle passed in, and a null result also falls back to
      /// HtmlTitle.
      /// </summary>
      public string GetHtmlTitle() => SeoContent?.Title.IsNullOrEmpty(HtmlTitle, true) ?? HtmlTitle;
      public string GetHtmlDescription() => SeoContent?.Description.IsNullOrEmpty(HtmlDescription, true) ?? HtmlDescription;
      public string GetKeywords() => SeoContent?.Keywords.IsNullOrEmpty(Keywords, true) ?? Keywords;
      public string GetCustomHead() => SeoContent?.CustomHead;
      public string GetCanonical() => Canonical;
      public IEnumerable<MetaTag> GetMetaTags()
      {
         var metaDist = this.MetaTags.ToDictionary(it => it.Key, it => it);
         if (!string.IsNullOrEmpty(SeoContent?.Meta))
         {
            // Each line is "key=value" and replaces any tag with the same key. A line without '='
            // is skipped.
            foreach (var meta in SeoContent.Meta.Split(System.Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
               var index = meta.IndexOf('=');
               if (index < 0) continue;
               var mt = new MetaTag(meta.Substring(0, index), meta.Substring(index + 1));
               metaDist.SetValue(mt.Key, mt);
            }
         }

         return metaDist.Values;
      }
      public static FrontSeo Create(Seo seo, object setterModel)
      {
         return new FrontSeo() { SeoContent = seo, SetterModel = setterModel };
      }
      public static FrontSeo Create(Page page,
         string setterSchema, string setterUUID,
         string seoUUID, string repository)
      {
         // With no repository, or with neither a setter nor a Seo UUID, no database is opened and
         // the page itself becomes the setter model.
         if (string.IsNullOrEmpty(repository) || (string.IsNullOrEmpty(setterUUID) && string.IsNullOrEmpty(seoUUID)))
            return Create(null, page);

         using (var rdb = RepositoryDbContext.Create(repository))
         {
            var seo = string.IsNullOrEmpty(seoUUID) ? null : rdb.Set<Seo>().FirstOrDefault(it => it.UUID == seoUUID);
            object setter = null;
            if (!string.IsNullOrEmpty(setterUUID))
            {
               setter = rdb.GetContent(setterSchema, setterUUID);
            }

            // The page is used as setter when no setter UUID was given or the lookup returned
            // null; the repository context is disposed on return.
            return Create(seo, setter ?? page);
         }
      }

      public void AddMicrodata<T>(Action<T> setValues) where T : IMicrodata, new()
      {
         // A failure in the constructor or in setValues is logged and swallowed, and the item is
         // then not added.
         try
         {
            var metadata = new T();
            setValues?.Invoke(metadata);
            this.Microdata.Add(metadata);
         }
         catch (Exception ex)
         {
            LogHelper.LogException<FrontSeo>(ex);
         }
      }
   }
}
