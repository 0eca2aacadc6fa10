/*
 * Base for a linked front-end resource rendered as an HTML tag; links default to the head and
 * order 0, and script links move to the body.
 */
using Elvavex.Helpers;
using System;
namespace Elvavex.Web.Models.Mvc
{
   public abstract class FrontLink
   {
      public string Url { get; set; }
      public bool AllowBundle { get; set; }
      public string Content { get; set; }
      public DateTime? LastModification { get; set; }
      public FrontLinkLocation Location { get; set; } = FrontLinkLocation.Head;
      public int Order { get; set; } = 0;
      public abstract string Render(bool addVersion);
      
   }
}
