using System;
namespace Elvavex.Web.Models
{
   public static class EditableHelper
   {
      public static IEditable CreateDescendantEditable<B>(this IEditable<B> editable, Type targetType)
      {
         // Example: B = Page and a derived type X give EditableDescendantBase<Page, X>; X must
         // derive from B or MakeGenericType throws.
         var descType = typeof(EditableDescendantBase<,>).MakeGenericType(typeof(B), targetType);
         return (IEditable)Activator.CreateInstance(descType, editable);
      }
   }
}
