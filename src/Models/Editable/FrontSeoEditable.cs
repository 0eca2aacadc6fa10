/*
 * Builds the admin form for a page's SEO: each editable Seo field is paired with a read-only
 * display of the value computed automatically, and a custom head field is added only for system
 * administrators.
 */
using Elvavex.Contents;
using Elvavex.Web.Models.Mvc;
using System.Collections.Generic;

namespace Elvavex.Web.Models.Editable
{
   public class FrontSeoEditable : EditableBase<FrontSeo>
   {
      public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
      {
         var model = context.GetTarget<FrontSeo>(null);
         // Creates the Seo item on first edit so the SeoContent.* fields have an object to bind
         // to; Seo.Create gets the setter model and the admin context cast to
         // FrontRequestInfoService, which is null for any other type.
         model.SeoContent = model.SeoContent ?? Seo.Create(model.SetterModel, context.GetAdminContext() as Services.FrontRequestInfoService);

         yield return this.Field(it => it.SeoContent.Title).WithTitle("Titulek");
         yield return this.Field(it => it.HtmlTitle).WithTitle("Standartní titulek", "Titulek nastavený automaticky dle obsahu").WithEditor(EditFieldType.Display);

         yield return this.Field(it => it.SeoContent.Description).WithTitle("Popis");
         yield return this.Field(it => it.HtmlDescription).WithTitle("Standartní popis", "Popis nastavený automaticky dle obsahu").WithEditor(EditFieldType.Display);

         yield return this.Field(it => it.SeoContent.Keywords).WithTitle("Klíčová slova");
         yield return this.Field(it => it.Keywords).WithTitle("Standartní klíčová slova", "Klíčová slova nastavená automaticky dle obsahu").WithEditor(EditFieldType.Display);

         yield return this.Field(it => it.Canonical).WithTitle("Kanonická url adresa", "Url adresa pro internetové vyhledávaše").WithEditor(EditFieldType.Display);

         // A missing admin context or a null auth service result counts as not sysadmin, so the
         // field is left out.
         if (context.GetAdminContext()?.AuthService.Invoke()?.IsSysadmin() ?? false)
            yield return this.Field(it => it.SeoContent.CustomHead).WithTitle("Vlastní hlavička").WithEditor(EditFieldType.TextArea);
      }

      public override EditableOptions GetOptions(EditableContext context)
      {
         return new EditableOptions() { AllowAutosave = false };
      }
   }
}
