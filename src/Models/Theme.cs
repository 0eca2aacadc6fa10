/*
 * Lists a theme's style files from the theme's folder, caching the list on first use, and adds
 * files from the same-named theme of the parent site that the local folder does not override. The
 * parent's list is built the same way, so files of further ancestors reach it through that list.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
namespace Elvavex.Web.Models
{
   public class Theme : SitePersistableBase
   {
      public Theme() { }
      public Theme(Site site, string name) : base(site, name) { }

      [JsonIgnore]
      public string Name { get { return UUID; } }

      /// <summary>
      /// Filled once by GetStyles and never cleared, so files added later are not seen by this
      /// instance.
      /// </summary>
      List<CssStyle> styles = null;
      public IEnumerable<CssStyle> GetStyles()
      {
         if (styles == null)
         {

            var file = new FileInfo(PersistableHelper.GetFilePath(this));
            var dir = file.Directory;
            styles = dir.Exists ? dir.GetFiles().Where((it) => !it.Extension.Equals(".json", StringComparison.OrdinalIgnoreCase)).Select((it) =>
            {
               // RelativePath starts one character before "Cms_Data" with backslashes turned to
               // slashes, so "C:\web\Cms_Data\t\a.css" becomes "/Cms_Data/t/a.css".
               return new CssStyle() { Name = it.Name, FilePath = it.FullName, RelativePath = it.FullName.Substring(it.FullName.IndexOf("Cms_Data") - 1).Replace('\\', '/') };
            }).ToList() : new List<CssStyle>();

            //Jestli je zděděné načíst eště rodičovské ale nepřepsané
            var site = new Site(base.SiteName).AsActual(false);
            // A theme that the parent site does not have inherits nothing.
            var parentTheme = site.Parent == null ? null : new Theme(site.Parent, UUID).AsActual(false);
            if (parentTheme != null)
            {
               var parentStyles = parentTheme.GetStyles();
               var dirLength = dir.FullName.Length;
               var parentDirLength = new FileInfo(PersistableHelper.GetFilePath(parentTheme)).Directory.FullName.Length;
               foreach (var it in parentStyles)
               {
                  // Compares paths relative to each theme folder, ignoring case: local "\A.css"
                  // and parent "\a.css" match, so the parent file is skipped.
                  if (!styles.Any((item) => item.FilePath.Substring(dirLength).ToLower() == it.FilePath.Substring(parentDirLength).ToLower())) styles.Add(it);
               }
            }
         }
         return styles;
      }
   }
}
