/*
 * Editor that is initialised with the field it edits.
 */
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;

namespace Elvavex.Web.Services.Editable;

public interface ISimpleEditor
{
    void Init(EditableFieldInfo field);
}
