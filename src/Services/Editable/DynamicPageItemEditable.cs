/*
 * Describes how a dynamic page item is edited in a popup grid whose autosave is off. Page types
 * are registered into the static PageTypes dictionary through AddPageType. When a new item is
 * created, a type selector offers the registered types that fit. Once the item has a TypeName, the
 * service registered under that name supplies default parameters, and each one becomes a field
 * stored in the item's Parameters.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Sites.Services;
using Elvavex.Web.Models;
using Elvavex.Web.Services.DynamicPage;

namespace Elvavex.Web.Services.Editable;

public class DynamicPageItemEditable : EditableBase<DynamicPageItem>
{
    public class _SelectItem : FieldSelectItem
    {
        public Func<EditableContext, bool>? OnFilter { get; set; }
        public bool AllowMulti { get; set; } = true;
    }
    /// <summary>
    /// Stores the type under its own key in the shared PageTypes dictionary; onFilter, when given,
    /// is checked against each editing context to decide whether the type is offered.
    /// </summary>
    public static void AddPageType(string type, string title, bool allowMulti = true, Func<EditableContext, bool> onFilter = null)
    {
        PageTypes.SetValue(type, new _SelectItem
        {
            Value = type,
            Title = title,
            AllowMulti = allowMulti,
            OnFilter = onFilter
        });
    }
    public static Dictionary<string, _SelectItem> PageTypes = new();

    public override EditableOptions GetOptions(EditableContext context)
    {
        return new EditableOptions()
        {
            GridTitle = "Sites",
            AllowPopupEdit = true,
            AllowDelete = true,
            AllowPopupCreate = true,
            OnGetDeleteConfirm = deleteConfirm,
            AllowAutosave = false
        };
    }
    string deleteConfirm(EditableContext context)
    {
        return "Opravdu chcete odstranit tuto položku stránky?";
    }
    IEnumerable<FieldSelectItem> getTypes(EditableContext context, DynamicPageItem item)
    {
        // A type is offered when it allows several instances or the page has no item of that type
        // yet, and its filter, if any, accepts the context; the result is sorted by title. For
        // example, a type with AllowMulti false that is already on the page is hidden.
        return PageTypes.Where(it => it.Value.AllowMulti || !item.Page.DynamicItems.Any(it2 => it2.TypeName == it.Key)).Where(it => it.Value.OnFilter == null || it.Value.OnFilter(context)).Select(it => it.Value).OrderBy(it => it.Title);
    }
    public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
    {
        DynamicPageItem item = (DynamicPageItem)context.Target;
        if (context.ForCreate)
        {
            // The type selector is only listed in create mode, and its choices are computed from
            // the current item when the select asks for them.
            yield return Field(p => p.TypeName).WithTitle("Typ").WithEditor(EditFieldType.Select).WithSelectItems((pageItem, field, filter) => getTypes(context, item)).WithDynamicEditable();
        }
        if (!string.IsNullOrEmpty(item?.TypeName))
        {
            // The service is looked up by the item's type name and then cast to IPageItemService
            // to read its default parameters.
            var service = Environment.GetService<IPageItemKeyService>(item.TypeName, false);
            foreach(var dv in(service as IPageItemService).DefaultParameters)
            {
                // Each parameter becomes a virtual field named Par_ plus its name. The getter
                // reads it from Parameters, using the declared default when it is absent, and the
                // setter writes it back; both convert to the parameter's target type.
                yield return Field($"Par_{dv.Name}", dv.Type, (fi, t) => ((DynamicPageItem)t).Parameters.GetValue(dv.Name, dv.Type.GetTargetType(), dv.DefaultValue), (fi, t, v) => ((DynamicPageItem)t).Parameters.SetValue(dv.Name, dv.Type.GetTargetType(), v)).WithTitle(dv.Title);
            }
        }
    }
}
