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
   }
}
