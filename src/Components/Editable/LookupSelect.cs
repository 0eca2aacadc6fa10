/*
 * Renders a plain HTML select whose options come from a LookupOptions source. The items are
 * fetched again each time the parameters are set. Each render turns every item into an option,
 * with Options.GetValue as its value and Options.GetLookupText as its text. The option whose value
 * matches the current Value, compared as invariant-culture text, is marked selected. A change
 * passes the chosen option's raw string to ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections;
using System.Globalization;
using System.Threading.Tasks;

namespace Elvavex.Web.Components.Editable
{
    /// <summary>
    /// A select whose items come from LookupOptions (loaded when the parameters are set).
    /// </summary>
    public class LookupSelect : ComponentBase
    {
        [Parameter]
        public LookupOptions Options { get; set; }

        [Parameter]
        public object Value { get; set; }

        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public bool Disabled { get; set; }

        /// <summary>
        /// Gets the value (LookupOptions.GetValue) of the chosen item.
        /// </summary>
        [Parameter]
        public Func<object, Task> ValueChanged { get; set; }

        /// <summary>
        /// Holds the items of the last load. It stays null until a load finishes or while Options
        /// is null, and then the select renders with no options.
        /// </summary>
        private IEnumerable items;

        protected override async Task OnParametersSetAsync()
        {
            // GetData is awaited with a null argument, so every parameter update reloads the whole
            // list, including a new Value from the parent.
            items = Options == null ? null : await Options.GetData(null);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Value and the option values are compared as invariant-culture strings, so an int 5
            // selects the option whose value is "5". A null Value becomes "", which matches only
            // an item whose value is null or empty.
            var selected = Convert.ToString(Value, CultureInfo.InvariantCulture) ?? "";
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "name", Name);
            builder.AddAttribute(3, "disabled", Disabled);
            // The handler forwards e.Value as the browser sends it, which is the option's string
            // and not the item. With no ValueChanged the change is ignored.
            builder.AddAttribute(4, "onchange", (Func<ChangeEventArgs, Task>)(e => ValueChanged == null ? Task.CompletedTask : ValueChanged(e.Value)));
            if (items != null)
            {
                foreach (var item in items)
                {
                    var value = Options.GetValue(item) ?? "";
                    builder.OpenElement(5, "option");
                    builder.AddAttribute(6, "value", value);
                    builder.AddAttribute(7, "selected", value == selected);
                    builder.AddContent(8, Options.GetLookupText(item));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
    }
}
