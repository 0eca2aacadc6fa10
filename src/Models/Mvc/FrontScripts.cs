/*
 * Collects script links for a front page and renders each as a script tag, together with flags and
 * the call used to start Blazor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Elvavex.Web.Models.Mvc
{
   public class FrontScriptLink : FrontLink
   {
      public FrontScriptLink() : base()
      {
         Location = FrontLinkLocation.Body;
      }
      public Dictionary<string, string> Attributes { get; set; }

      public override string Render(bool addVersion)
      {
         var url = Url;
         // Adds a day-level version such as v=yyyyMMdd, joined with '&' when the URL already has a
         // query string; without a modification time the URL is unchanged.
         if (addVersion && LastModification.HasValue)
            url += (url.Contains("?") ? "&" : "?") + $"v={LastModification:yyyyMMdd}";

         // Renders each attribute as key or key="value", space-separated; for example defer with
         // an empty value and type with module give defer type="module".
         var attr = Attributes == null ? "" : string.Join(" ", Attributes.Select(it => it.Key + (string.IsNullOrEmpty(it.Value) ? "" : @"=""" + it.Value + @"""")));
         return $"<script src=\"{url}\" {attr}></script>";
      }
   }
   public class FrontScripts
   {
      public List<FrontLink> Links { get; protected set; } = new List<FrontLink>();
      public void Add(string url, Dictionary<string, string> attributes = null,
         bool allowBundle = true, int order = 0, FrontLinkLocation location = FrontLinkLocation.Body)
      {
         Links.Add(new FrontScriptLink()
         {
            Url = url,
            Attributes = attributes,
            AllowBundle = allowBundle,
            Order = order,
            Location = location,
         });
      }

      public bool FrontBlazor { get; set; } = true;
      /// <summary>
      /// A static default read when each instance is created, so changing it affects only
      /// FrontScripts built afterwards.
      /// </summary>
      public static string DefaultBlazorStart = "startBlazor();";
      public string BlazorStart { get; set; } = DefaultBlazorStart;

      public bool RenderAdmin { get; set; } = true;
   }
}
