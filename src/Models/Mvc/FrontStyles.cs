/*
 * Collects stylesheet links for a front page, each rendered as a link tag in the head by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Elvavex.Web.Models.Mvc
{
   public class FrontStyleLink : FrontLink
   {
      public override string Render(bool addVersion)
      {
         var url = Url;
         // Appends the same v=yyyyMMdd version as script links, using '&' when a query string
         // already exists.
         if (addVersion && LastModification.HasValue)
            url += (url.Contains("?") ? "&" : "?") + $"v={LastModification:yyyyMMdd}";

         return @"<link rel=""stylesheet"" href=""" + url + @""" />";
      }
   }
   public class FrontStyles
   {
      public List<FrontLink> Links { get; protected set; } = new List<FrontLink>();
      public void Add(string url, bool allowBundle = true)
      {
         Links.Add(new FrontStyleLink() { Url = url, AllowBundle = allowBundle });
      }
   }
}
