/*
 * Describes data repositories for editing. It defines four fields: name, display name, and two
 * flags shown as check columns in the grid, one for broadcasting and one for versioning. The
 * options allow popup create and edit, and the delete confirmation is built from the target
 * repository's name.
 */
using Elvavex.Contents;
using Elvavex.Contents.Inbuild;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using System.Collections.Generic;

namespace Elvavex.Web.Services
{
    public class RepositoryEditable : EditableBase<Repository>
    {
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            yield return new EditableFieldInfo { Name = "Name", Title = "Název" };
            yield return new EditableFieldInfo { Name = "DisplayName", Title = "Titulek" };
            yield return new EditableFieldInfo { Name = "EnableBroadcasting", Title = "Povolen broadcast", GridFieldType = Models.GridFieldType.Check };
            yield return new EditableFieldInfo { Name = "EnableVersioning", Title = "Povoleno verzování", GridFieldType = Models.GridFieldType.Check };
        }
        private string deleteConfirm(EditableContext context)
        {
            // The context target must be a Repository. For example, a repository named main gives
            // "Realy want to delete repository 'main'?".
            return "Realy want to delete repository '" + context.GetTarget<Repository>().Name + "'?";
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions
            {
                AllowPopupCreate = true,
                AllowPopupEdit = true,
                GridTitle = "Data repositories",
                GridDescription = "List of data repositories",
                OnGetDeleteConfirm = deleteConfirm
            };
        }
    }
}
