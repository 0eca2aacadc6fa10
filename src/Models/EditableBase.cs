using Elvavex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace Elvavex.Web.Models
{
   /// <summary>
   /// Base for admin editing definitions of T; only GetFields must be supplied, every other member
   /// has a working default.
   /// </summary>
   public abstract class EditableBase<T> : IEditable<T>, IEditable
   {
      public abstract IEnumerable<EditableFieldInfo> GetFields(EditableContext context);

      /// <summary>
      /// Needs a public parameterless constructor on T, otherwise Activator throws.
      /// </summary>
      public virtual object CreateNew(EditableContext context) { return System.Activator.CreateInstance(typeof(T)); }

      public virtual EditableOptions GetOptions(EditableContext context) { return new EditableOptions(); }

      public virtual IEnumerable<IEditableAction> GetCustomActions(EditableContext context) { yield break; }

      /// <summary>
      /// Fields marked NoGrid are left out of the list grid, and the rest are shown in GridPosition
      /// order.
      /// </summary>
      public virtual IEnumerable<EditableFieldInfo> ListFields(EditableContext context) =>
         from it in GetFields(context) where it.GridFieldType != GridFieldType.NoGrid orderby it.GridPosition select it;

      public virtual void RefreshTarget(EditableContext context) { }

      public virtual Task OnEvent(EditableEventArgs e) { return Task.CompletedTask; }

      /// <summary>
      /// A field for the property the lambda reads.
      /// </summary>
      protected EditableFieldInfo Field(Expression<Func<T, object>> property) => EditableHelper.CreateField(property);

      /// <summary>
      /// A field of another editable's type (hides the `using static EditableHelpers` one).
      /// </summary>
      protected static EditableFieldInfo Field<TX>(IEditable<TX> editable, Expression<Func<TX, object>> property) => EditableHelper.CreateField(property);

      /// <summary>
      /// A field without a property, read and written by the given delegates.
      /// </summary>
      protected EditableFieldInfo Field(string name, EditFieldType type, Func<EditableFieldInfo, object, object> getValue, Action<EditableFieldInfo, object, object> setValue)
      {
         return new EditableFieldInfo() { Name = name, EditFieldType = type, OnGetValue = getValue, OnSetValue = setValue };
      }
   }
}
