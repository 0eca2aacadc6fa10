/*
 * Defines the popup-editable grid for HTML blocks, with creating, editing and deleting allowed.
 * Deleting asks a Czech confirmation that names the block and its site. The block name is shown
 * read-only, the body is edited in an HTML editor and the user id in a text box.
 */
using Elvavex.Sites;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Editable;

internal class HtmlBlockEditable : EditableBase<HtmlBlock>
{
    public override EditableOptions GetOptions(EditableContext context)
    {
        return new EditableOptions()
        {
            GridTitle = "Html bloky",
            AllowPopupEdit = true,
            AllowDelete = true,
            AllowPopupCreate = true,
            OnGetDeleteConfirm = deleteConfirm
        };
    }
    string deleteConfirm(EditableContext context)
    {
        return $"Opravdu chcete smazat Html blok '{context.GetTarget<HtmlBlock>().UUID}' ve webu '{context.GetTarget<HtmlBlock>().SiteName}'?";
    }
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        yield return Field(t => t.UUID).WithTitle("Název bloku").WithEditor(EditFieldType.Display);
        yield return Field(t => t.Body).WithTitle("Value").WithEditor(EditFieldType.Html);
        yield return Field(t => t.UserId).WithTitle("Uživatel").WithEditor(EditFieldType.TextBox);
    }
}
