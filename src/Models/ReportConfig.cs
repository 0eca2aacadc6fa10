/*
 * Site-persisted report definition whose settings are all strings; ReportConfigEditable edits
 * PrintOptions and PreviewData as JSON text.
 */
using Elvavex.Contents;
using Elvavex.Sites;
namespace Elvavex.Web.Models
{
   public class ReportConfig : SitePersistableBase, IReportConfig
   {
      public ReportConfig() { }

      public ReportConfig(Site site, string name) : base(site, name) { }

      public string ImplementationType { get; set; }
      public string ModelType { get; set; }
      public string PreviewData { get; set; }
      public string DataFile { get; set; }
      public string PrintOptions { get; set; }
   }
}
