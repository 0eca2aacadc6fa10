/*
 * Defines the admin form for a report configuration, with the name editable only on creation and
 * the site always read-only.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using System.Collections.Generic;
namespace Elvavex.Web.Models
{
   public class ReportConfigEditable : EditableBase<ReportConfig>
   {
      public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
      {
         // UUID serves as the name, so after creation it is only displayed, not changed.
         yield return this.Field(it => it.UUID).WithTitle("Name").WithEditor(context.ForCreate ? EditFieldType.TextBox : EditFieldType.Display);
         yield return this.Field(it => it.SiteName).WithTitle("Site").WithEditor(EditFieldType.Display);
         yield return this.Field(it => it.ModelType).WithTitle("Model type");
         // Options are entered as raw JSON text in a text area; this form neither parses nor
         // validates them.
         yield return this.Field(it => it.PrintOptions).WithTitle("Printing options (JSON)", "Dictionary of  options for report service.")
            .WithEditor(EditFieldType.TextArea);
         yield return this.Field(it => it.DataFile).WithTitle("Data file", "Name of external faile for report data. Should be view from site to use for report or other for different implementation. If null or empty then is used relative file {UUID}.schtml");
         yield return this.Field(it => it.PreviewData).WithTitle("Preview data (JSON)").WithEditor(EditFieldType.TextArea);
      }
   }
}
