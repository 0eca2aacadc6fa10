using Elvavex.Web.Models;
using System;
using System.Linq.Expressions;

namespace Elvavex.Helpers
{
   /// <summary>
   /// Field of an editable, for `using static` (inside EditableBase its own Field is used).
   /// </summary>
   public static class EditableHelpers
   {
      public static EditableFieldInfo Field<T>(IEditable<T> editable, Expression<Func<T, object>> property) => EditableHelper.CreateField(property);
   }
}
