/*
 * Configures the page grid with popup create, edit and delete and with autosave off, and asks for
 * confirmation naming the page and site before a delete. The UUID is shown as the page name, can
 * be entered only on creation, and is required along with the title.
 */
using Elvavex.Web.Models;
using static Elvavex.Helpers.EditableHelpers;

namespace Elvavex.Web.Services.Editable {
	public class PageEditable : EditableBase<Page> {

		public override EditableOptions GetOptions(EditableContext context) {

			return new EditableOptions() {
				GridTitle = "Pages",
				AllowPopupEdit = true,
				AllowDelete = true,
				AllowPopupCreate = true,
				OnGetDeleteConfirm = deleteConfirm,
				AllowAutosave = false,

			};

		}




		string deleteConfirm(EditableContext context) {
			var t = context.GetTarget<Page>();
			return $"Realy want to delete page '{t.Name}' in site '{t.SiteName}'?";
		}

		public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context) {

			yield return
				Field<Page>(this, t=>t.UUID)
				.WithTitle("Název stránky")
				.WithEditor(context.ForCreate ? EditFieldType.TextBox : EditFieldType.Display)
				.WithNotNull("Název stránky musí být zadán")
			;

			yield return
				Field<Page>(this, t => t.PageTitle)
				.WithTitle("Titulek stránky")
				.WithNotNull("Titulek stránky musí být zadán");

		}


	}
}
