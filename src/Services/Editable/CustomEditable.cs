/*
 * Builds an editable definition from two delegates. Listing fields is handed to the supplied
 * function, which also receives this instance. Options come from the options delegate, or from a
 * default EditableOptions when none was given.
 */
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Editable;

public class CustomEditable<T> : EditableBase<T>
{
    Func<CustomEditable<T>, EditableContext, IEnumerable<EditableFieldInfo>> getFields;
    Func<EditableContext, EditableOptions> gridOptions;

    public CustomEditable(Func<CustomEditable<T>, EditableContext, IEnumerable<EditableFieldInfo>> getFields, Func<EditableContext, EditableOptions> getOptions)
    {
        this.gridOptions = getOptions;
        this.getFields = getFields;
    }

    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        return getFields(this, context);
    }

    public override EditableOptions GetOptions(EditableContext context)
    {
        return this.gridOptions != null ? this.gridOptions(context) : new EditableOptions();
    }
}
