using Elvavex.Common;
using Elvavex.Helpers;
using Elvavex.Web.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Services.Editable;
using Microsoft.AspNetCore.Components;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{

    /// <summary>
    /// Marks a Blazor editor component with its key, priority and render mode for registration.
    /// </summary>
    public class EditableControlAttribute : Attribute
    {
        /// <summary>
        /// Identification of editable control
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// Number that identifies order.
        /// </summary>
        public int Order { get; set; } = 1;

        /// <summary>
        /// Determines how to render a control: EditorOnly/LabelOnly/field.
        /// </summary>
        public EditableControlRenderType ControlRender { get; set; } = EditableControlRenderType.EditorOnly;
    }

    /// <summary>
    /// Provides and registers custom editable control defined as blazor component and accepts standard parameters Editable, Field and EditableContext
    /// </summary>
    /// <typeparam name="T">Type of blazor component that accept standars parameters Editable, Field and EditableContext</typeparam>
    /// <remarks>
    /// Register this service with RegisterEditControl registration\
    /// </remarks>
    public class EditableControlService<T> : ICustomEditableControl, IKeyService<string>
        where T : EditableComponentBase
    {
        /// <summary>
        /// Returns control key of T. If T has no EditableControlAttribute, null is returned
        /// </summary>
        /// <param name="throwOnError">Raise execption when EditbaleControlAttribute is not registered.</param>
        public static string GetControlKey(bool throwOnError = true)
        {
            var at = GetControlAttribute(throwOnError);
            return at?.ControlType;
        }

        private static EditableControlAttribute GetControlAttribute(bool throwOnError = true)
        {
            var type = typeof(T);
            // Inherited attributes count, so a subclass of a marked component reuses its key.
            var at = type.GetCustomAttributes(typeof(EditableControlAttribute), true).Cast<EditableControlAttribute>().FirstOrDefault();
            if (at == null && throwOnError) throw new Exception($"Type '{type.Name}' does not have EditableControlAttribute.");
            return at;
        }

        public string Key { get; protected internal set; }

        public EditableControlService()
        {
            // Without an attribute the key stays null rather than throwing; CompareKey then fails.
            Key = GetControlKey(false);
        }

        public EditableControlService(string key)
        {
            Key = key;
        }

        public RenderFragment Render(IEditable editable, EditableFieldInfo field, EditableContext editableContext, Func<ValueChangeEventArgs<object>, Task> onChange)
        {
            return builder =>
            {
                builder.OpenComponent<T>(0);
                builder.AddAttribute(1, nameof(EditableComponentBase.Editable), editable);
                builder.AddAttribute(2, nameof(EditableComponentBase.Field), field);
                builder.AddAttribute(3, nameof(EditableComponentBase.EditableContext), editableContext);
                // ControlParam is passed only when the field defines one, so components not
                // declaring it still render for fields without it.
                if (field?.CustomEditParam != null)
                    builder.AddAttribute(4, "ControlParam", field.CustomEditParam);
                builder.AddAttribute(5, nameof(EditableComponentBase.OnChange),
                            EventCallback.Factory.Create<ValueChangeEventArgs<Object>>(this, onChange));
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Unlike the key, Priority and GetRenderType throw when the component has no
        /// EditableControlAttribute.
        /// </summary>
        public int Priority => EditableControlService<T>.GetControlAttribute().Order;

        public int CompareKey(string compareTo)
        {
            return Key.CompareTo(compareTo);
        }

        public EditableControlRenderType GetRenderType(IEditable editable, EditableFieldInfo field, object target)
        {
            // Controls given by explicit type always render as a full field, ignoring the
            // attribute's render mode.
            if (field.CustomEditType != null)
                return EditableControlRenderType.Field;
            else
                return EditableControlService<T>.GetControlAttribute().ControlRender;
        }
    }
}
