/*
 * Serves as the base for editing controls that read and write one value of a target object. When a
 * field description is given, values go through it against the context's target; otherwise
 * subclasses supply their own getter and setter. Every change passes through setValue. OnChange
 * can cancel the change or replace the value before it is stored, and AfterChange runs once it is
 * stored.
 */
using Microsoft.AspNetCore.Components;
using Elvavex.Web.Models;
using Elvavex.Web.Components;
using System.Text.Json;
using System.Linq.Expressions;
using Elvavex.Persistency;
using Elvavex.HTML;
using Elvavex.Web.Components.Admin;
using Microsoft.AspNetCore.Components.Web;
using static Elvavex.Helpers.JsonHelper;

namespace Elvavex.Web.Components
{
    public abstract class EditableComponentBase : FrontComponentBase
    {
        [Parameter]
        public IEditable Editable { get; set; }

        [Parameter]
        public EditableFieldInfo Field { get; set; }

        [Parameter]
        public EditableContext EditableContext { get; set; }

        /// <summary>
        /// Null when no editing context is given.
        /// </summary>
        public object Target => EditableContext?.Target;

        [Parameter]
        public bool AllowEdit { get; set; } = true;

        [Parameter]
        public Action<IValidatorEventArgs> OnValidation { get; set; } = default!;

        [Parameter]
        public object ControlParam { get; set; } = default!;

        [Parameter]
        public EventCallback<ValueChangeEventArgs<object>> OnChange { get; set; } = default!;

        [Parameter]
        public EventCallback<ValueChangeEventArgs<object>> AfterChange { get; set; } = default!;

        protected virtual void EmptyValidation(IValidatorEventArgs e)
        {
        }

        /// <summary>
        /// Returns null when the parameter is unset and returns it unchanged when it already has
        /// type T. Otherwise it is treated as a JSON string to deserialize, and a non-string value
        /// or bad JSON ends in an exception naming the component type.
        /// </summary>
        protected virtual T? GetControlParam<T>() {
            if (ControlParam == null) return (T?)(object?)null;
            if (ControlParam is T) return (T)ControlParam;

            try
            {
                return DeserializeDerived<T>((string)ControlParam);
            }
            catch (Exception e)
            {
                throw new Exception($"Invalid configuration for {GetType().Name}: {e.Message}.", e);
            }
        }

        protected virtual T? getValue<T>()
        {
            return Field != null ? Field.GetValue<T>(Target) : getNonFieldValue<T>();
        }

        protected abstract T? getNonFieldValue<T>();

        protected virtual void setFieldValue(object value) => Field.SetValue(Target, value);

        protected abstract void setNonFieldValue(object value);

        protected virtual async Task setValue(object value)
        {
            try
            {
                // Handlers may set Cancel to stop the change or replace Value; the possibly
                // replaced value is the one stored.
                var args = new ValueChangeEventArgs<object>() { Sender = this, Value = value };
                await OnChange.InvokeAsync(args);
                // A cancelled change is neither stored nor passed on to AfterChange.
                if (args.Cancel) return;
                if (Field != null) 
                    setFieldValue(args.Value);
                else 
                    setNonFieldValue(args.Value);
                await AfterChange.InvokeAsync(args);
            }
            catch (Exception ex)
            {
                // A failure in the handlers or in the store is shown to the user instead of
                // propagating.
                await modalService.ShowExceptionAsync(ex);
            }
        }
    }
}
