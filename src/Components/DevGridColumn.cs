/*
 * Provides the base grid column: it holds a column's settings as component parameters, registers
 * itself with the surrounding grid and turns a row item into display text. The grid arrives as a
 * cascading parameter, and the column adds itself to it each time its parameters are set. Cell
 * text comes from a property expression that is compiled on first use and formatted with an
 * optional format string. RenderValue either hands the item to a custom renderer or HTML-encodes
 * that text.
 */
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.Linq.Expressions;
using static Elvavex.Helpers.ReflectionHelper;
using static Elvavex.Helpers.LocalizationHelper;

namespace Elvavex.Web.Components
{
    public class DevGridColumn<TItem> : ComponentBase, IPropertyAccessor<TItem>
    {
        [CascadingParameter]
        protected DevGrid<TItem> Grid { get; set; } = default!;

        [Parameter]
        public bool Visible { get; set; } = true;

        [Parameter]
        public string Title { get; set; } = default!;

        [Parameter]
        public string Format { get; set; } = default!;

        [Parameter]
        public bool Sortable { get; set; } = true;

        [Parameter]
        public bool AllowFilter { get; set; } = false;

        private ListSortDirection? _initialSort = null;

        [Parameter]
        public ListSortDirection? InitialSort { get => _initialSort; set => _initialSort = value; }

        [Parameter]
        public Expression<Func<TItem, object>> Property { get; set; } = default!;

        [Parameter]
        public Func<TItem?, DevGridColumn<TItem>, object> OnRenderValue { get; set; } = default!;

        [Parameter]
        public Func<IQueryable<TItem>, DbContext, ListSortDirection, IQueryable<TItem>> CustomSort { get; set; } = default!;

        [Parameter]
        public virtual RenderFragment<ColumnTemplateModel<TItem>>? ColumnTemplate { get; set; } = default!;

        [Parameter]
        public RenderFragment<ColumnTemplateModel<TItem>> HeaderTemplate { get; set; } = default!;

        [Inject]
        protected Elvavex.Web.Components.Admin.WebRazorHelper razorHelper { get; set; } = default!;

        internal Func<TItem, object>? compilledProperty = null;

        private string propertyName = null;

        public DevGridColumn() : base() { }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // Runs on every parameter update, not just the first. Outside a grid there is no
            // cascading value, so nothing is registered.
            Grid?.AddColumn(this);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// The name is computed once and cached: from the property expression if set, otherwise
        /// from the title formatted as a class name, or from an empty string when both are null.
        /// Later changes to Title or Property do not change it.
        /// </summary>
        public string GetName()
        {
            if (propertyName is null)
            {
                if (Property != null)
                    propertyName = GetPropertyName(Property);
                else
                    propertyName = StringHelper.FormatAsClassname(Title ?? "");
            }
            return propertyName;
        }

        protected internal string getValue(TItem? item)
        {
            string value = "";
            if (Property != null)
            {
                try
                {
                    // The expression is compiled once and reused for every later row.
                    if (compilledProperty is null)
                        compilledProperty = Property.Compile();

                    // Without a format the value is inserted unchanged via "{0}". For example,
                    // Format "{0:N2}" turns 1234.5 into a grouped two-decimal number in the
                    // current culture.
                    value = string.Format(Format ?? "{0}", compilledProperty(item));
                }
                catch (NullReferenceException)
                {
                    // A null partway along the property path, such as a missing parent object,
                    // shows as a dash instead of failing the cell.
                    value = "-";
                }
                catch (Exception e)
                {
                    // Other failures are logged, and the message is shown in the cell after a
                    // fixed prefix, so one bad value does not stop the grid from rendering.
                    LogHelper.LogException<DevGridColumn<TItem>>(e, null);
                    value = $"Chyba: {e.Message}";
                }
                
            }
            return value;
        }

        public object RenderValue(TItem item)
        {
            if (OnRenderValue != null)
                return OnRenderValue(item, this);
            else
                return (new MarkupString(System.Net.WebUtility.HtmlEncode(getValue(item))));
        }
    }

}
