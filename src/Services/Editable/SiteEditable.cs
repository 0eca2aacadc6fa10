/*
 * Configures the site grid with popup create, edit and delete. The name is entered and checked for
 * uniqueness only on creation and is display-only afterwards. The parent site is read-only.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Models;
using static Elvavex.Helpers.EditableHelpers;

namespace Elvavex.Web.Services.Editable {
	public class SiteEditable : EditableBase<Site> {

		public override EditableOptions GetOptions(EditableContext context) {

			return new EditableOptions() {
				GridTitle = "Sites",
				AllowPopupEdit = true,
				AllowDelete = true,
				AllowPopupCreate = true,
				OnGetDeleteConfirm = deleteConfirm,

			};

		}


		string deleteConfirm(EditableContext context) {
			var t = context.GetTarget<Site>();
			return "Realy want to delete site '"+t.Name+"'?";
		}


		public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context) {

			if (context.ForCreate)
				yield return Field<Site>(this, p => p.Name)
					.WithTitle("Name", "Name o site")
					.WithNotNull("Name of site is required")
					.WithValidation((f, v, t) => validateName((string)v, (Site)t), "Site name must be unique.");
			else
				yield return Field(this, p => p.Name).WithTitle("Name").WithEditor(EditFieldType.Display);

			yield return Field(this, p => p.DisplayName).WithTitle("Title", "User title of site");
			yield return Field(this, p => p.Repository).WithTitle("Repository");
			yield return Field(this, p => p.Parent).WithTitle("Parent site").WithReadonly();

		}

		/// <summary>
		/// Builds a Site under the target's parent with the entered name and reports the name as
		/// unique when AsActual finds nothing. Empty input passes this check.
		/// </summary>
		private bool validateName(string value, Site target) {
			if (string.IsNullOrEmpty(value))
				return true;

			var site = new Site(target.Parent, value);
			var other = site.AsActual();
			return other == null;
		}
	}
}
