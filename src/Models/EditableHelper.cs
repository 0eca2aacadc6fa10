using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Components.Editable;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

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

      /// <summary>
      /// A field for the property the lambda reads; Name is its dotted path.
      /// </summary>
      public static EditableFieldInfo CreateField<T>(Expression<Func<T, object>> property)
      {
         return new EditableFieldInfo()
         {
            Name = ReflectionHelper.GetFullPropertyName(property),
            PropertyExpression = property
         };
      }

      /// <summary>
      /// A field of a content item for its property.
      /// </summary>
      public static EditableFieldInfo ContentField<T>(this IEditable<T> editable, Expression<Func<T, object>> property) => CreateField(property);

      /// <summary>
      /// A field of a content item for a schema column; the editor follows the column's data type.
      /// </summary>
      public static EditableFieldInfo ContentField<T>(this IEditable<T> editable, Column column)
      {
         return new EditableFieldInfo()
         {
            Name = column.Name,
            Title = column.Name,
            EditFieldType = getEditFieldType(DataTypeHelper.GetTargetType(column.DataType))
         };
      }

      private static EditFieldType getEditFieldType(Type type)
      {
         type = Nullable.GetUnderlyingType(type) ?? type;
         if (type == typeof(bool))
            return EditFieldType.CheckBox;
         if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            return EditFieldType.DateTime;
         if (type == typeof(int) || type == typeof(long) || type == typeof(short))
            return EditFieldType.Int;
         if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
            return EditFieldType.Float;
         return EditFieldType.TextBox;
      }

      public static EditableFieldInfo WithTitle(this EditableFieldInfo field, string title, string description = null)
      {
         field.Title = title;
         if (description != null)
            field.Description = description;
         return field;
      }

      public static EditableFieldInfo WithEditor(this EditableFieldInfo field, EditFieldType type)
      {
         field.EditFieldType = type;
         return field;
      }

      /// <summary>
      /// The value is required; message is the validation error.
      /// </summary>
      public static EditableFieldInfo WithNotNull(this EditableFieldInfo field, string message)
      {
         field.AllowNull = false;
         field.Validations.Add(ValidationBase.Required(message));
         return field;
      }

      /// <summary>
      /// Adds a check of (field, value, target); false fails with error.
      /// </summary>
      public static EditableFieldInfo WithValidation(this EditableFieldInfo field, Func<EditableFieldInfo, object, object, bool> check, string error)
      {
         field.Validations.Add(new ValidationBase(check, error));
         return field;
      }

      public static EditableFieldInfo WithReadonly(this EditableFieldInfo field)
      {
         field.Readonly = true;
         return field;
      }

      public static EditableFieldInfo WithSelectItems(this EditableFieldInfo field, Func<object, EditableFieldInfo, string, IEnumerable<FieldSelectItem>> items)
      {
         field.GetSelectItems = items;
         return field;
      }

      /// <summary>
      /// Marks a field whose change changes the other fields (the form is rebuilt).
      /// </summary>
      public static EditableFieldInfo WithDynamicEditable(this EditableFieldInfo field)
      {
         field.DynamicEditable = true;
         return field;
      }

      /// <summary>
      /// Edits the value with a select filled by the lookup options.
      /// </summary>
      public static EditableFieldInfo WithLookupEditor(this EditableFieldInfo field, Func<LookupOptions> factory)
      {
         field.EditFieldType = EditFieldType.Select;
         field.CustomEditParam = factory();
         return field;
      }

      public static EditableFieldInfo WithGetValue(this EditableFieldInfo field, Func<EditableFieldInfo, object, object> getValue)
      {
         field.OnGetValue = getValue;
         return field;
      }

      public static EditableFieldInfo WithSetValue(this EditableFieldInfo field, Action<EditableFieldInfo, object, object> setValue)
      {
         field.OnSetValue = setValue;
         return field;
      }

      /// <summary>
      /// Raises the event on the editable; false when a handler cancelled it. With a modal service,
      /// an exception of the handler is shown and counts as cancelled.
      /// </summary>
      public static async Task<bool> CallEvent(this IEditable editable, EditableEventType type, EditableContext context, IModalService modal = null)
      {
         var args = new EditableEventArgs() { EventType = type, Context = context };
         try
         {
            await editable.OnEvent(args);
         }
         catch (Exception ex) when (modal != null)
         {
            await modal.ShowExceptionAsync(ex);
            return false;
         }
         return !args.Cancel;
      }
   }
}
