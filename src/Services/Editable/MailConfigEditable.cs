/*
 * Describes the edit fields for a MailConfig. The site and template lookups are created through
 * factories that fetch persistable services. The template lookup is limited to the site of the
 * config being edited.
 */
using Elvavex.Web.Services.Editable.Options;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Config;
using Elvavex.Web.Models;
using System.Linq.Expressions;
using static Elvavex.Helpers.EditableHelpers;

namespace Elvavex.Web.Services.Editable {
	public class MailConfigEditable : EditableBase<MailConfig> {

		public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context) {
			var uuidField =
				Field<MailConfig>(this, it => it.UUID)
				.WithTitle("Identifikátor")
				.WithNotNull("Identifikátor je povinný");
			// The identifier is editable only when creating a config with no UUID yet. When
			// editing, or when creating one that already has a UUID, it is display-only.
			if (!context.ForCreate || !string.IsNullOrEmpty(((MailConfig)context.Target)?.UUID))
				uuidField = uuidField.WithEditor(EditFieldType.Display);
			yield return uuidField;

			yield return
				Field<MailConfig>(this, it => it.SiteName)
				.WithTitle("Site")
				.WithLookupEditor(() => new Services.Editable.Options.PersistableLookupOptions<Sites.Site>(Environment.GetService<IPersistableService<Sites.Site>>()) { AllowNull = false });

			yield return
				Field<MailConfig>(this, it => it.Subject)
				.WithTitle("Subject mailu");

			yield return
				Field<MailConfig>(this, it => it.SenderAddress)
				.WithTitle("Odesilatel", "E-mail odesilatele");

			yield return
				Field<MailConfig>(this, it => it.RecipientAddresses)
				.WithTitle("Příjemci", "Seznam e-mailů příjemců oddělených středníkem");

			yield return
				Field<MailConfig>(this, it => it.MailViewName)
				.WithTitle("Šablona")
				.WithLookupEditor(() => {

					var persistableService = Environment.GetService<IPersistableService<TemplateView>>();

					// This runs each time the lookup loads data, so it reads the target's current
					// site, and it falls back to "base" when there is no target or no site.
					Func<string> getSiteName = () => ((MailConfig)context.Target)?.SiteName ?? "base";

					return new SitePersistableLookupOptions<TemplateView>(persistableService) { GetSiteName = getSiteName, AllowNull = true };
				});

			yield return
				Field<MailConfig>(this, it => it.Text)
				.WithTitle("Text mailu")
				.WithEditor(EditFieldType.TextArea);

		}
	}

}
