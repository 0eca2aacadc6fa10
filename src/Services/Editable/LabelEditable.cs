/*
 * Defines the popup-editable grid for site labels, with creating, editing and deleting allowed.
 * Deleting asks a Czech confirmation that names the label and its site. The name and value can be
 * edited, while the category is only displayed.
 */
using Elvavex.Sites;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Editable;

public class LabelEditable : EditableBase<Label>
{
    public override EditableOptions GetOptions(EditableContext context)
    {
        return new EditableOptions()
        {
            GridTitle = "Titulky",
            AllowPopupEdit = true,
            AllowDelete = true,
            AllowPopupCreate = true,
            OnGetDeleteConfirm = deleteConfirm
        };
    }
    string deleteConfirm(EditableContext context)
    {
        return $"Opravdu chcete smazat titulek '{context.GetTarget<Label>().Name}' ve webu '{context.GetTarget<Label>().SiteName}'?";
    }
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        yield return Field(t => t.Name).WithTitle("Název");
        yield return Field(t => t.Value).WithTitle("Hodnota");
        yield return Field(t => t.Category).WithTitle("Kategorie").WithEditor(EditFieldType.Display);
    }
}
