/*
 * Builds the render fragment that edits one field of an edited object. The field's value is read
 * from the context's target once, when the fragment is built. A switch on EditFieldType then picks
 * one of these: a read-only display, a text area, an HTML editor, a checkbox, a lookup or item
 * select, or a typed input. Every editing control routes its change through one shared delegate.
 * That delegate wraps the value in ValueChangeEventArgs, lets onChange replace or cancel it,
 * writes it to the target and then calls afterChange. Displays pass the value through formatValue,
 * while inputs use invariant-culture text or formatInputValue.
 */
using Elvavex.Web.Components;
using Elvavex.Web.Components.Editable;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Services
{
    public partial class EditableService
    {
        /// <summary>
        /// Renders the editor of one field (without its label): the custom control of a Custom
        /// field, otherwise the input for its EditFieldType. A change goes to onChange, which may
        /// replace the value or cancel it; then the value is set on the target and afterChange
        /// runs.
        /// </summary>
        public virtual RenderFragment RenderFieldEditor(EditableFieldInfo field, IEditable editable, EditableContext context, Func<ValueChangeEventArgs<object>, Task> onChange, Func<Task> afterChange)
        {
            // Custom fields leave everything to RenderCustomControl, which gets onChange but never
            // afterChange.
            if (field.EditFieldType == EditFieldType.Custom)
                return RenderCustomControl(editable, field, context, onChange);

            // A null context leaves target null, and it is handed to GetValue and SetValue as is.
            var target = context?.Target;
            // The value and text are read here, outside the fragment, so re-running the same
            // fragment shows these captured values. A value changed elsewhere shows only after a
            // new call to RenderFieldEditor.
            var value = field.GetValue(target);
            // Invariant culture gives the input culture-independent text, so 1.5 becomes "1.5" and
            // never "1,5".
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);

            // This is the shared change path. onChange sees the args first and may set Cancel or
            // put a different Value. Only when the change is not cancelled is args.Value, not the
            // raw v, written to the target, and afterChange runs after that. An exception from
            // onChange or SetValue ends the chain before afterChange.
            Func<object, Task> change = async v =>
            {
                var args = new ValueChangeEventArgs<object>() { Sender = field, Value = v };
                if (onChange != null)
                    await onChange(args);
                if (args.Cancel)
                    return;
                field.SetValue(target, args.Value);
                if (afterChange != null)
                    await afterChange();
            };
            // Inputs give strings; an empty one is no value.
            Func<ChangeEventArgs, Task> changeText = e => change(e.Value is string s && s.Length == 0 ? null : e.Value);

            return builder =>
            {
                // None and Hidden render nothing, so fields of these types cannot be changed from
                // here.
                switch (field.EditFieldType)
                {
                    case EditFieldType.None:
                    case EditFieldType.Hidden:
                        break;

                    // The read-only variants show the value formatted in the current culture and
                    // attach no change handler.
                    case EditFieldType.Display:
                        builder.OpenElement(0, "span");
                        builder.AddAttribute(1, "class", "field-display");
                        builder.AddContent(2, formatValue(field, context, target, value));
                        builder.CloseElement();
                        break;

                    case EditFieldType.DisplayTextArea:
                        builder.OpenElement(3, "textarea");
                        builder.AddAttribute(4, "class", "form-control field-display");
                        builder.AddAttribute(5, "readonly", true);
                        builder.AddAttribute(6, "value", formatValue(field, context, target, value));
                        builder.CloseElement();
                        break;

                    case EditFieldType.DisplayHtml:
                        builder.OpenElement(7, "div");
                        builder.AddAttribute(8, "class", "field-display");
                        // MarkupString emits the formatted text as raw HTML without encoding it,
                        // so whatever OnFormatValue or the field returns is inserted as markup.
                        builder.AddContent(9, new MarkupString(formatValue(field, context, target, value)));
                        builder.CloseElement();
                        break;

                    case EditFieldType.TextArea:
                        builder.OpenElement(10, "textarea");
                        builder.AddAttribute(11, "class", "form-control");
                        builder.AddAttribute(12, "name", field.Name);
                        builder.AddAttribute(13, "disabled", field.Readonly);
                        builder.AddAttribute(14, "value", text);
                        builder.AddAttribute(15, "onchange", changeText);
                        builder.CloseElement();
                        break;

                    case EditFieldType.Html:
                        builder.OpenComponent<DevHtmlEditor>(16);
                        builder.AddComponentParameter(17, nameof(DevHtmlEditor.Value), text);
                        // The HTML editor reports a string, which goes through the same change
                        // path as every other control.
                        builder.AddComponentParameter(18, nameof(DevHtmlEditor.ValueChanged), EventCallback.Factory.Create<string>(this, v => change(v)));
                        builder.AddComponentParameter(19, nameof(DevHtmlEditor.AllowEdit), !field.Readonly);
                        builder.CloseComponent();
                        break;

                    case EditFieldType.CheckBox:
                        builder.OpenElement(20, "input");
                        builder.AddAttribute(21, "type", "checkbox");
                        builder.AddAttribute(22, "class", "form-check-input");
                        builder.AddAttribute(23, "name", field.Name);
                        builder.AddAttribute(24, "disabled", field.Readonly);
                        // Only a boxed true checks the box; null or any non-bool value leaves it
                        // unchecked.
                        builder.AddAttribute(25, "checked", value is bool b && b);
                        // A bool from the browser is passed through and a string is parsed with
                        // bool.TryParse. Anything else becomes false, for example null or "on".
                        builder.AddAttribute(26, "onchange", (Func<ChangeEventArgs, Task>)(e => change(e.Value is bool c ? c : bool.TryParse(e.Value as string, out var p) && p)));
                        builder.CloseElement();
                        break;

                    case EditFieldType.Select:
                    case EditFieldType.Autocomplete:
                        // A LookupOptions in CustomEditParam takes precedence and gets the raw
                        // value and the shared change delegate. The target then receives the
                        // chosen option's string from LookupSelect.
                        if (field.CustomEditParam is LookupOptions lookup)
                        {
                            builder.OpenComponent<LookupSelect>(27);
                            builder.AddComponentParameter(28, nameof(LookupSelect.Options), lookup);
                            builder.AddComponentParameter(29, nameof(LookupSelect.Value), value);
                            builder.AddComponentParameter(30, nameof(LookupSelect.Name), field.Name);
                            builder.AddComponentParameter(31, nameof(LookupSelect.Disabled), field.Readonly);
                            builder.AddComponentParameter(32, nameof(LookupSelect.ValueChanged), change);
                            builder.CloseComponent();
                            break;
                        }
                        // GetSelectItems receives the target, the field and null. With no provider
                        // the list is empty, so the select holds at most the blank option.
                        var items = (field.GetSelectItems?.Invoke(target, field, null) ?? Enumerable.Empty<FieldSelectItem>()).ToList();
                        builder.OpenElement(33, "select");
                        builder.AddAttribute(34, "class", "form-control");
                        builder.AddAttribute(35, "name", field.Name);
                        builder.AddAttribute(36, "disabled", field.Readonly);
                        // The chosen option gives back its item's value, not its text.
                        builder.AddAttribute(37, "onchange", (Func<ChangeEventArgs, Task>)(e => change(items.FirstOrDefault(it => Convert.ToString(it.Value, CultureInfo.InvariantCulture) == (string)e.Value)?.Value)));
                        // A blank leading option is added only when there is no value and no item
                        // is flagged Selected, so the browser does not show the first real item as
                        // the current choice.
                        if (value == null && !items.Any(it => it.Selected))
                        {
                            builder.OpenElement(38, "option");
                            builder.AddAttribute(39, "value", "");
                            builder.CloseElement();
                        }
                        foreach (var item in items)
                        {
                            var itemValue = Convert.ToString(item.Value, CultureInfo.InvariantCulture);
                            builder.OpenElement(40, "option");
                            builder.AddAttribute(41, "value", itemValue);
                            // An item is marked when it flags itself Selected or when its
                            // invariant text equals the current value's text; for example, value 3
                            // and item value 3 both give "3".
                            builder.AddAttribute(42, "selected", item.Selected || (value != null && itemValue == text));
                            builder.AddContent(43, item.Title);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        break;

                    default:
                        builder.OpenElement(44, "input");
                        // getInputType maps the field type to an HTML input type, and any unmapped
                        // type becomes a text input.
                        builder.AddAttribute(45, "type", getInputType(field.EditFieldType));
                        builder.AddAttribute(46, "class", "form-control");
                        builder.AddAttribute(47, "name", field.Name);
                        if (field.EditFieldType == EditFieldType.Float)
                            builder.AddAttribute(48, "step", "any");
                        builder.AddAttribute(49, "disabled", field.Readonly);
                        // Dates and times are rewritten into the input's own format; other values
                        // use the invariant text read above.
                        builder.AddAttribute(50, "value", formatInputValue(field.EditFieldType, value, text));
                        builder.AddAttribute(51, "onchange", changeText);
                        builder.CloseElement();
                        break;
                }
            };
        }

        /// <summary>
        /// Applies the field's OnFormatValue hook when one is set, then converts with the current
        /// culture, unlike the editable inputs, which use invariant text. A null result becomes an
        /// empty string.
        /// </summary>
        private static string formatValue(EditableFieldInfo field, EditableContext context, object target, object value)
        {
            if (field.OnFormatValue != null)
                value = field.OnFormatValue(field, context, target, value);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Int and Float share "number". Password, Email and Url map to their matching types, and
        /// every other type renders as "text".
        /// </summary>
        private static string getInputType(EditFieldType type)
        {
            switch (type)
            {
                case EditFieldType.Date: return "date";
                case EditFieldType.Time: return "time";
                case EditFieldType.DateTime: return "datetime-local";
                case EditFieldType.Int:
                case EditFieldType.Float: return "number";
                case EditFieldType.Password: return "password";
                case EditFieldType.Email: return "email";
                case EditFieldType.Url: return "url";
                default: return "text";
            }
        }

        /// <summary>
        /// Dates and times in the form the HTML inputs expect.
        /// </summary>
        private static string formatInputValue(EditFieldType type, object value, string text)
        {
            // The formats match HTML date and time inputs: the date part as year-month-day, and
            // hours and minutes in 24-hour form, with seconds dropped. A DateTime on a field of
            // any other type falls through to the invariant text.
            if (value is DateTime d)
            {
                switch (type)
                {
                    case EditFieldType.Date: return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    case EditFieldType.Time: return d.ToString("HH:mm", CultureInfo.InvariantCulture);
                    case EditFieldType.DateTime: return d.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture);
                }
            }
            // A TimeSpan is formatted only for Time fields. hh is the hours component, so a span
            // of 1 day and 2 hours gives "02:00".
            if (value is TimeSpan t && type == EditFieldType.Time)
                return t.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
            return text;
        }
    }
}
