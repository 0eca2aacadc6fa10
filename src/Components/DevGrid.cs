/*
 * Renders a table of TItem rows fetched through the OnGetDataAsync callback, with optional
 * sortable headers, a tree of lazily loaded child rows, a bar of action buttons, and either
 * numbered paging or a load-more button. BuildRenderTree first emits the Columns and Actions
 * content inside a cascading value of this grid, so child DevGridAction components can find the
 * grid and call AddAction; AddColumn is the matching entry point for columns. The first render
 * after that picks the initial sort and loads data. RefreshAsync, loadMore, sort and treeClick all
 * go through loadData, which builds a context from the shared sortColumn, sortDirection and
 * pageIndex fields and stores results in data and rawData for the next render.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elvavex.Web.Components
{
    public class DevGrid<TItem> : ComponentBase
    {
        /// <summary>
        /// Returns the top-level rows held now: null before the first load, and growing as
        /// load-more pages are appended. Child rows are reachable through each row's SubItems.
        /// </summary>
        public IEnumerable<DevGridRow<TItem>> GetCurrentData() => data;


        /// <summary>
        /// Sent to the callback in every context and used to compute IsMoreItems; at zero or below
        /// that computation is skipped and IsMoreItems stays null, so the load-more button never
        /// shows.
        /// </summary>
        [Parameter]
        public int PageSize { get; set; } = 50;

        /// <summary>
        /// When true, the first render with registered columns triggers one load and resets this to
        /// false; when false, the grid stays empty until RefreshAsync is called.
        /// </summary>
        [Parameter]
        public bool InitialRefresh { get; set; } = true;

        /// <summary>
        /// Any value other than None adds an expander cell to the header and to every row, and
        /// records each row's TreeLevel.
        /// </summary>
        [Parameter]
        public GridTree TreeStyle { get; set; } = GridTree.None;

        [Parameter]
        public string IconPrefix { get; set; } = "fa";

        /// <summary>
        /// Type of paging in the grid <see cref="GridPaging"/>
        /// </summary>
        [Parameter]
        public GridPaging PagingType { get; set; } = GridPaging.None;

        /// <summary>
        /// A list of all columns in the grid
        /// </summary>
        public List<DevGridColumn<TItem>> GridColumns { get; } = new List<DevGridColumn<TItem>>();

        /// <summary>
        /// A list of all actions in the grid
        /// </summary>
        public List<DevGridAction<TItem>> GridActions { get; } = new List<DevGridAction<TItem>>();

        /// <summary>
        /// Rendered inside the cascading value, so components placed here receive this grid as
        /// their cascading parameter.
        /// </summary>
        [Parameter]
        public RenderFragment Columns { get; set; }

        [Parameter]
        public RenderFragment Actions { get; set; }

        /// <summary>
        /// Custom content to override the default tree expander
        /// </summary>
        [Parameter]
        public RenderFragment<DevGridRow<TItem>> Expander { get; set; }

        /// <summary>
        /// Called for the header with a null row and for every data row; it may change ClassName,
        /// and setting IsRendered to false on a data row hides that row and all of its children.
        /// </summary>
        [Parameter]
        public Action<DevGridRow<TItem>, RowStyle> SetRowStyle { get; set; }

        /// <summary>
        /// Receives a context with the page, page size, sort column, direction and parent item,
        /// which is default for the top level. An IPagedList result lets the grid use its
        /// TotalCount and show numbered paging.
        /// </summary>
        [Parameter]
        public Func<GetDataContext<TItem>, Task<IEnumerable<TItem>>> OnGetDataAsync { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override async Task OnInitializedAsync()
        {
            await  base.OnInitializedAsync();
        }

        /// <summary>
        /// Columns exist only once the child content has rendered, so the initial sort and the
        /// first load wait until after the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await  base.OnAfterRenderAsync(firstRender);
            // If no column has registered by the first render, nothing loads here, and later
            // renders never retry because firstRender is then false.
            if (firstRender && GridColumns.Any())
            {
                sortColumn = GridColumns.FirstOrDefault(it => it.InitialSort != null);
                if (sortColumn != null)
                    sortDirection = sortColumn.InitialSort.Value;

                if (InitialRefresh)
                {
                    // Clearing the flag keeps a later parameter value from being mistaken for a
                    // pending first load.
                    InitialRefresh = false;
                    await RefreshAsync(false);
                }

                // RefreshAsync was called with changeState false, so this explicit render is what
                // shows the loaded rows.
                await InvokeAsync(() => StateHasChanged());
            }
        }

        /// <summary>
        /// Collects, depth first, the Ids of expanded rows under parent, or under the top level
        /// when parent is null. Children of collapsed rows are not visited. Example: expanded A
        /// with expanded child B gives [A.Id, B.Id]. The cast needs TItem to be IIdentifiable,
        /// which RefreshAsync checks before calling.
        /// </summary>
        private IEnumerable<object> getSelection(DevGridRow<TItem> parent)
        {
            var res = new List<object>();
            var cur = parent == null ? data : parent.SubItems;
            if (cur != null)
                foreach (var row in cur.Where(it => it.Expanded))
                {
                    res.Add(((IIdentifiable)row.Item).Id);
                    res.AddRange(getSelection(row));
                }

            return res;
        }

        /// <summary>
        /// Reloads the top level, and when preserveSelection is set and TItem is IIdentifiable,
        /// re-expands the rows that were expanded before. In that case the page is setPage if
        /// given, 0 for LoadMore, or else the current page. Otherwise it is setPage or 0. Example:
        /// on page 3 with numbered paging, a sort keeps page 3 for IIdentifiable items and returns
        /// to page 0 for others.
        /// </summary>
        public async Task RefreshAsync(bool changeState = false, bool preserveSelection = true, int? setPage = null)
        {
            IEnumerable<object> expand = Array.Empty<object>();

            if (preserveSelection && ReflectionHelper.IsAssignableTo<TItem, IIdentifiable>())
            {
                expand = getSelection(null);
                pageIndex = setPage.HasValue ? setPage.GetValueOrDefault() : PagingType == GridPaging.LoadMore ? 0 : Math.Max(pageIndex, 0);
            }else
            {
                pageIndex = setPage ?? 0;
            }

            // Only one page is kept, so with LoadMore paging a refresh starts again at the first
            // page and drops the extra pages loaded after it.
            data = (await loadData()).ToList();

            // Re-expansion matches Ids against the freshly loaded rows and fetches their children
            // again where needed.
            if (preserveSelection && ReflectionHelper.IsAssignableTo<TItem, IIdentifiable>() && (expand?.Any() ?? false))
                await expandItems(data, expand);

            if (changeState)
                await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Marks every row whose Id compares equal to one of the saved Ids as expanded, fetches its
        /// children when SubItems is null, and recurses so nested expansions come back too. Ids
        /// must implement IComparable and accept the saved values in CompareTo. A saved Id whose
        /// ancestor is not expanded is never reached.
        /// </summary>
        private async Task expandItems(IEnumerable<DevGridRow<TItem>> data, IEnumerable<object> expand)
        {
            foreach (var item in data.Where(it => expand.Any(it2 => ((System.IComparable)((IIdentifiable)it.Item).Id).CompareTo(it2) == 0)))
            {
                item.Expanded = true;
                if (item.SubItems == null)
                    item.SubItems = (await loadData(item)).ToList();

                await expandItems(item.SubItems, expand);
            }
        }

        /// <summary>
        /// Lets outside code request a re-render on the component's dispatcher after changing grid
        /// or row state.
        /// </summary>
        public Task ChangeStateAsync()
        {
            return InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Takes a snapshot of the current paging and sort state for one callback call. Child loads
        /// carry the current page index too, and the parent item is default for the top level.
        /// Being virtual, it lets a derived grid fill in more of the context.
        /// </summary>
        protected virtual GetDataContext<TItem> createDataContext(TItem currentItem)=>new GetDataContext<TItem>(){
            Page = this.pageIndex,
            PageSize = this.PageSize,
            Sort = this.sortColumn,
            Direction = this.sortDirection,
            Parent = currentItem
        };

        /// <summary>
        /// Fetches one page for the top level, or the children of current when it is given, and
        /// wraps each item in a row linked to its parent. IsMoreItems and rawData are recomputed on
        /// every top-level load; a child load leaves them to the top level.
        /// </summary>
        private async Task<IEnumerable<DevGridRow<TItem>>> loadData(DevGridRow<TItem> current = null)
        {
            IEnumerable<TItem> items = new List<TItem>();
            var currentItem = current == null ? default : current.Item;
            if (OnGetDataAsync != null)
                items = await OnGetDataAsync(createDataContext(currentItem));
            if (current != null)
                return items.Select(it => new DevGridRow<TItem>(it, current));

            IsMoreItems = null;
            rawData = items;

            if (PageSize > 0 && IsMoreItems == null)
            {
                // With an IPagedList the total spans all pages; otherwise it is just the count of
                // returned items. Example: PageSize 50 and TotalCount 120 give true on page 0 (120
                // > 50) and false on page 2 (120 > 150 is false).
                var totalItems = rawData is IPagedList ? ((IPagedList)rawData).TotalCount : rawData.Count();
                IsMoreItems = totalItems > (pageIndex + 1) * PageSize;
            }

            // current is null on this path, so these rows have no parent row.
            return rawData.Select(it => new DevGridRow<TItem>(it, current));
        }

        /// <summary>
        /// Advances to the next page and appends its rows to a new list built from the old ones.
        /// Earlier rows keep their expanded state, and loadData recomputes IsMoreItems for the new
        /// page.
        /// </summary>
        private async Task loadMore()
        {
            pageIndex++;
            var newrows = await loadData();
            var oldrows = data == null ? null : data.ToList();
            if (oldrows == null)
                oldrows = new List<DevGridRow<TItem>>();

            oldrows.AddRange(newrows);
            data = oldrows;
        }


        /// <summary>
        /// Clicking the current sort column toggles its direction, and clicking another column
        /// starts it ascending. The header's event callback re-renders after this completes, so no
        /// explicit state change is requested.
        /// </summary>
        protected async Task sort(DevGridColumn<TItem> col)
        {
            if (sortColumn != col)
            {
                sortDirection = ListSortDirection.Ascending;
                sortColumn = col;
            }
            else
            {
                sortDirection = sortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            }

            await RefreshAsync(changeState: false);
        }

        /// <summary>
        /// Looks the column up by GetName; an unknown name is ignored without reloading.
        /// </summary>
        public Task Sort(string propertyName, ListSortDirection direction)
        {
            var col = GridColumns.FirstOrDefault(it => it.GetName() == propertyName);
            if (col == null)
                return Task.CompletedTask;

            sortColumn = col;
            sortDirection = direction;
            return RefreshAsync(false);
        }

        /// <summary>
        /// Duplicates are ignored. The first added column with InitialSort becomes the sort column
        /// unless one is already chosen.
        /// </summary>
        public void AddColumn(DevGridColumn<TItem> col)
        {
            if (!GridColumns.Contains(col))
                GridColumns.Add(col);
            if (sortColumn == null && col.InitialSort != null)
            {
                sortColumn = col;
                sortDirection = col.InitialSort.Value;
            }
        }

        public void AddAction(DevGridAction<TItem> action)
        {
            if (!GridActions.Contains(action))
                GridActions.Add(action);
        }

        /// <summary>
        /// Children are fetched only on the first expansion and kept in SubItems, so collapsing and
        /// expanding again reuses them. Pass stateChange false to batch several toggles before one
        /// render.
        /// </summary>
        protected async Task treeClick(DevGridRow<TItem> item, bool stateChange = true)
        {
            if (!item.Expanded)
            {
                if (item.SubItems == null)
                {
                    var subitems = await loadData(item);
                    item.SubItems = subitems.ToList();
                }
            }

            item.Expanded = !item.Expanded;
            if (stateChange)
                await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// A null item means the header row, which starts with the class thead-dark. Top-level rows
        /// use level 0.
        /// </summary>
        protected RowStyle getRowStyle(DevGridRow<TItem> item, int level)
        {
            var res = new RowStyle()
            {
                Level = level,
                ClassName = item == null ? "thead-dark" : ""
            };
            if (SetRowStyle != null)
                SetRowStyle(item, res);
            return res;
        }

        /// <summary>
        /// Every element uses a fixed sequence number, so the renderer can match output between
        /// renders while rows and pages vary.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // IsFixed false lets child components receive updates if the cascaded grid is
            // re-supplied.
            builder.OpenComponent<CascadingValue<DevGrid<TItem>>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", false);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(4, Columns);
                childBuilder.AddMarkupContent(5, "\r\n\r\n    ");
                childBuilder.AddContent(6, Actions);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "dev-grid");

            // VisibleEvent and EnabledEvent are evaluated on every render, so buttons follow the
            // grid state.
            if (GridActions.Any())
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "dev-grid-actions");
                foreach (var action in GridActions)
                {
                    if (action.VisibleEvent == null || action.VisibleEvent())
                    {
                        builder.OpenElement(12, "button");
                        builder.AddAttribute(13, "class", "btn btn-primary dev-grid-actions " + action.ClassName);
                        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e => await action.OnAction(this)));
                        builder.AddAttribute(15, "disabled", action.EnabledEvent != null && !action.EnabledEvent());
                        // The title is inserted as raw markup, not as encoded text.
                        builder.AddContent(16, (MarkupString)action.Title);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            builder.OpenElement(17, "table");
            builder.AddAttribute(18, "class", "table table-sm table-responsive-md table-bordered mt-3 header-fixed");

            // Passes a null row so SetRowStyle can restyle the header.
            var rowstyle = getRowStyle(null, 0);

            builder.OpenElement(19, "thead");
            builder.AddAttribute(20, "class", rowstyle.ClassName);
            builder.OpenElement(21, "tr");

            if (TreeStyle != GridTree.None)
            {
                // An empty header cell keeps the columns aligned with the expander cell of each
                // row.
                builder.AddMarkupContent(22, "<th class=\"dev-grid-tree\"></th>");
            }

            foreach (var col in GridColumns.Where(it => it.Visible))
            {
                builder.OpenElement(23, "th");
                builder.AddAttribute(24, "class", "dev-grid-col-" + col.GetName());
                if (col.HeaderTemplate != null)
                {
                    // A header template gets a row wrapping default(TItem), because no real item
                    // applies to the header.
                    builder.AddContent(25, col.HeaderTemplate(new ColumnTemplateModel<TItem>(col, this, new DevGridRow<TItem>(default(TItem)))));
                }
                else if (col.Sortable)
                {
                    builder.OpenElement(26, "a");
                    builder.AddAttribute(27, "href", "javascript:void(0)");
                    builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sort(col)));
                    builder.AddAttribute(29, "class", "text-white");
                    builder.OpenElement(30, "span");
                    builder.AddContent(31, col.Title);
                    builder.CloseElement();
                    // Only the active sort column shows a direction icon.
                    if (sortColumn == col)
                    {
                        builder.OpenElement(32, "span");
                        builder.AddAttribute(33, "class", "sort-direction ml-2  " + ((sortDirection == ListSortDirection.Ascending) ? SortAscIconClass : SortDescIconClass));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(34, col.Title);
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n\r\n        ");

            builder.OpenElement(36, "tbody");
            if (data != null)
            {
                foreach (var item in data)
                {
                    builder.AddContent(37, renderRow(item, 0));
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // Shown only for LoadMore paging when the last top-level load reported more items.
            if (PagingType == GridPaging.LoadMore && IsMoreItems == true)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "pagging");
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "type", "button");
                builder.AddAttribute(42, "class", "btn btn-load-more");
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, loadMore));
                builder.AddMarkupContent(44, "Zobrazit další");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Numbered paging appears only when the callback returned an IPagedList.
            if (PagingType == GridPaging.Paging && rawData is IPagedList list)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "pagging");
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "page-stats");
                // Example: PageIndex 2, PageSize 50 and TotalCount 120 give 101 - 120 z 120.
                builder.AddContent(49, StringHelper.FormatWith("{0} - {1} z {2}", (list.PageIndex * list.PageSize) + 1, Math.Min((list.PageIndex + 1) * list.PageSize, list.TotalCount), list.TotalCount));
                builder.CloseElement();
                builder.AddMarkupContent(50, "\r\n            ");
                builder.OpenElement(51, "span");
                builder.AddAttribute(52, "class", "page-items");

                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "page-prev " + (pageIndex <= 0 ? "disabled" : ""));
                // Paging passes preserveSelection false, so the requested page is always used and
                // expanded rows are not restored.
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => this.RefreshAsync(changeState: true, preserveSelection: false, setPage: Math.Max(pageIndex - 1, 0))));
                builder.AddMarkupContent(56, "<span>« </span>Předchozí");
                builder.CloseElement();

                // Keys are zero-based page indices, shown as Key + 1; an entry whose value is not
                // true is shown as an ellipsis.
                foreach (var kvp in list.GetPages(10))
                {
                    builder.OpenElement(57, "span");
                    builder.AddAttribute(58, "class", "page-item page-item-" + kvp.Key.ToString() + " " + (pageIndex == kvp.Key ? "current" : ""));
                    builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => this.RefreshAsync(changeState: true, preserveSelection: false, setPage: kvp.Key)));
                    builder.AddContent(60, kvp.Value == true ? (kvp.Key + 1).ToString() : "...");
                    builder.CloseElement();
                }

                builder.OpenElement(61, "span");
                // The disabled class is only styling here; the handler clamps the target so it
                // never passes PageCount - 1.
                builder.AddAttribute(62, "class", "page-next " + (pageIndex + 1 >= list.PageCount ? "disabled" : ""));
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => this.RefreshAsync(changeState: true, preserveSelection: false, setPage: Math.Min(pageIndex + 1, list.PageCount - 1))));
                builder.AddMarkupContent(64, "Další");
                builder.AddMarkupContent(65, "<span> »</span>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Draws indentation and the expand button for one row. parentLavel comes from the parent's
        /// TreeLevel, which renderRow set before rendering the children. Example: a level-2 row has
        /// a parent at level 1, so it gets one separator and one cross; a top-level row gets none.
        /// The button is disabled, with the no-subitems icon, once a row has expanded and found no
        /// children.
        /// </summary>
        protected RenderFragment renderExpander(DevGridRow<TItem> item)
        {
            int parentLavel = item.ParentRow?.TreeLevel ?? -1;
            bool disabled = item.Expanded && !(item.SubItems?.Any() ?? false);
            return (builder)=>{

                if (parentLavel >= 0)
                {
                    for (var x = 0; x <= parentLavel - 1; x++)
                        builder.AddMarkupContent(66, "<span class=\"dev-tree-level-separator\"></span>");

                    builder.AddMarkupContent(67, "<span class=\"dev-tree-level-cross\"></span>");
                }
                builder.OpenElement(68, "button");
                builder.AddAttribute(69, "class", "btn btn-sm");
                builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => treeClick(item, true)));
                builder.AddAttribute(71, "disabled", disabled);
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", item.Expanded ? (disabled ? NoSubitemsIconClass : CollapseIconClass) : ExpandIconClass);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(74, "\r\n        ");
            };
        }

        /// <summary>
        /// Returns an empty fragment for rows that SetRowStyle hides, which also hides their
        /// children. Otherwise it renders the row cells and then recurses into expanded children at
        /// level + 1.
        /// </summary>
        protected RenderFragment renderRow(DevGridRow<TItem> item, int level = 0)
        {
            var style = getRowStyle(item, level);
            if (!style.IsRendered)
                return (builder) => { };

            return (builder)=>{
                builder.AddMarkupContent(75, "\r\n    ");
                builder.OpenElement(76, "tr");
                builder.AddAttribute(77, "class", style.ClassName);
                builder.AddAttribute(78, "data-type", item.GetType().Name.FormatAsClassname());
                // Rows whose item is not IIdentifiable, or whose Id is null, get an empty data-id.
                builder.AddAttribute(79, "data-id", (item.Item is IIdentifiable it ? it.Id?.ToString() ?? "" : ""));

                if (TreeStyle != GridTree.None)
                {
                    item.TreeLevel = level;
                    builder.OpenElement(80, "td");
                    builder.AddAttribute(81, "class", "dev-grid-tree");
                    builder.AddContent(82, Expander != null ? Expander(item) : renderExpander(item));
                    builder.CloseElement();
                }

                foreach (var col in GridColumns.Where(it => it.Visible))
                {
                    builder.OpenElement(83, "td");
                    builder.AddAttribute(84, "class", "dev-grid-col-" + col.GetName());
                    if (col.ColumnTemplate == null)
                    {
                        // The default value is already encoded markup.
                        var value = col.RenderValue(item.Item);
                        if (value is MarkupString markup)
                            builder.AddContent(85, markup);
                        else
                            builder.AddContent(85, value);
                    }
                    else
                    {
                        builder.AddContent(86, col.ColumnTemplate(new ColumnTemplateModel<TItem>(col, this, item)));
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();

                // Children render only when the row is expanded and actually has children.
                if (item.Expanded && (item.SubItems?.Any() ?? false))
                {
                    foreach (var subitem in item.SubItems)
                    {
                        builder.AddContent(87, renderRow(subitem, level + 1));
                    }
                }
            };
        }

        /// <summary>
        /// These static icon classes are shared by every grid with the same TItem, so changing one
        /// affects all of them.
        /// </summary>
        public static string SortAscIconClass = "fas fa-arrow-up";
        public static string SortDescIconClass = "fas fa-arrow-down";
        public static string ExpandIconClass = "far fa-plus-square";
        public static string CollapseIconClass = "far fa-minus-square";
        public static string NoSubitemsIconClass = "fas fa-caret-right";



        /// <summary>
        /// A null sortColumn means no sort is sent to the callback.
        /// </summary>
        private DevGridColumn<TItem> sortColumn = null;
        private ListSortDirection sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// data is null until the first load; rawData holds only the last top-level page as
        /// returned, which the paging footer reads.
        /// </summary>
        private IEnumerable<DevGridRow<TItem>> data = null;
        private IEnumerable<TItem> rawData = null;
        /// <summary>
        /// Zero-based index of the page that was loaded last.
        /// </summary>
        private int pageIndex = 0;

        /// <summary>
        /// Reset to null at the start of each top-level load and computed again only when PageSize
        /// is positive.
        /// </summary>
        public bool? IsMoreItems { get; set; } = false;

        private string filter = "";
    }
}
