/*
 * Adapts content items of type T for editing by building fields from the repository schema whose
 * name comes from T. Each schema column becomes a field whose value is read and written by field
 * name on the item. The schema is loaded on first use from the repository named in options, which
 * the constructor resolves. Grid and edit titles use the schema name, popup create, edit and
 * delete are allowed, and new items come from ContentBase.Create<T>.
 */
using Elvavex.Contents;
using Elvavex.Contents.Inbuild;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public class ContentEditable<T> : EditableBase<T>
        where T : ContentBase
    {
        protected Elvavex.Contents.Schema _schema = null;
        protected RepositoryContextPersistableOptions options;

        public ContentEditable()
        {
            options = Environment.GetService<RepositoryContextPersistableOptions>();
        }

        protected virtual Elvavex.Contents.Schema schema
        {
            get
            {
                // Lazy cache: the schema is resolved through AsActual. If that returns null,
                // _schema stays null, so the lookup runs again on the next access and GetFields
                // throws.
                return _schema ?? (_schema = PersistableHelper.AsActual(new Elvavex.Contents.Schema(new Repository(options.RepositoryName), ContentHelper.GetSchemaName(typeof(T))), false));
            }
        }

        protected virtual Type getEditType(Column col)
        {
            return DataTypeHelper.GetTargetType(col.DataType);
        }

        protected virtual object getValue(Web.Models.EditableFieldInfo info, object target)
        {
            var item = target as T;
            // Reads the value stored under the field name, with null as the fallback.
            return item.GetValue<object>(info.Name, null);
        }

        protected virtual void setValue(EditableFieldInfo info, object target, object value)
        {
            var item = target as T;
            item.SetValue(info.Name, value);
        }
        public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            if (schema == null) throw new Exception("Cannot get schema for " + typeof(T).Name);
            // Fields follow the columns' Order values. For example, columns with Order 3, 1 and 2
            // yield fields in the order 1, 2, 3.
            foreach (var column in schema.Columns.OrderBy(it => it.Order))
            {
                // The virtual getValue and setValue are attached as delegates, so subclass
                // overrides change how every field reads and writes.
                yield return this.ContentField<T>(column).WithGetValue(getValue).WithSetValue(setValue);
            }
        }

        public override EditableOptions GetOptions(EditableContext context)
        {
            return new EditableOptions()
            {
                GridTitle = schema.Name,
                AllowPopupEdit = true,
                AllowDelete = true,
                AllowPopupCreate = true,
                EditTitle = schema.Name
            };
        }

        public override IEnumerable<IEditableAction> GetCustomActions(EditableContext context)
        {
            // The delete action is offered only when the options allow delete. Its confirm text
            // comes from OnGetDeleteConfirm when that is set, otherwise from DeleteConfirm.
            var options = GetOptions(context);
            if (options.AllowDelete)
                yield return new EditableAction
                {
                    Title = "Smazat záznam",
                    Confirm = options.OnGetDeleteConfirm?.Invoke(context) ?? options.DeleteConfirm,
                    Action = (t) =>
                    {
                        PersistableHelper.DeleteDescendant((ContentBase)context.Target);
                        // After deletion the target is cleared and the modal closes.
                        t.Target = null;
                        t.ModalResult = ModalButtonType.Close;
                        return Task.CompletedTask;
                    }
                };
        }

        public override object CreateNew(EditableContext context) => ContentBase.Create<T>();
    }
}
