/*
 * Adapts an editable written for base type B to a derived type T by forwarding each overridden
 * member to the wrapped editable, so T gets B's fields, options, actions and event handling
 * unchanged.
 */
using Elvavex.Helpers;
using System.Collections.Generic;
namespace Elvavex.Web.Models
{
   public class EditableDescendantBase<B, T> : EditableBase<T>, IEditable<B> where T : B
   {
      protected IEditable<B> baseEditable;

      /// <summary>
      /// EditableHelper.CreateDescendantEditable builds this type by reflection, with the base
      /// editable as the only constructor argument.
      /// </summary>
      public EditableDescendantBase(IEditable<B> baseEditable)
      {
         this.baseEditable = baseEditable;
      }
      public override IEnumerable<EditableFieldInfo> GetFields(EditableContext context) => baseEditable.GetFields(context);
      /// <summary>
      /// The new object comes from the base editable, so it need not be a T.
      /// </summary>
      public override object CreateNew(EditableContext context) => baseEditable.CreateNew(context);
      public override EditableOptions GetOptions(EditableContext context) => baseEditable.GetOptions(context);
      public override IEnumerable<IEditableAction> GetCustomActions(EditableContext context) => baseEditable?.GetCustomActions(context);
      public override IEnumerable<EditableFieldInfo> ListFields(EditableContext context) => baseEditable.ListFields(context);
      public override void RefreshTarget(EditableContext context) => baseEditable.RefreshTarget(context);
      public override Task OnEvent(EditableEventArgs e) => baseEditable.OnEvent(e);
   }
}
