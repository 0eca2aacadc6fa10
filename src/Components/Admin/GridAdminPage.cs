/*
 * Renders a content grid of T whose first column is a checkbox that adds items to, or removes them
 * from, the page context's SelectedItems, matching items by UUID. The remaining columns come from
 * the list fields of the page's editable. The page head reads the same selection to drive its
 * buttons, so every selection change refreshes the head. Creating, editing and deleting go through
 * the editable and modal services, and then both the grid and the head are refreshed. Both are
 * reached through references captured at render time, so a refresh before the first render does
 * nothing.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Admin;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvavex.Web.Components.Admin
{
    /// <summary>
    /// Admin page with the content grid of T: a selection column and the list fields of the page's
    /// editable (the first one opens the editor). Its head shows the title and the page buttons;
    /// CreateNew, EditSelected and DeleteSelected are their actions.
    /// </summary>
    public class GridAdminPage<T> : AdminPageBase, IGridAdminPage where T : ContentBase
    {
        [Parameter]
        public PageAdminOptions<T> Options { get; set; }

        [Inject]
        protected DevGridService devGridService { get; set; }

        [Inject]
        protected EditableService editableService { get; set; }

        [Inject]
        protected IModalService modalService { get; set; }

        [Inject]
        protected WebRazorHelper razorHelper { get; set; }

        /// <summary>
        /// The grid, set once the page has rendered.
        /// </summary>
        public DevContentGrid<T> grid { get; private set; }

        /// <summary>
        /// Captured from the AdminPageHead built in RenderHead. It stays null until that head
        /// renders, a case refreshHead handles.
        /// </summary>
        private AdminPageHead head;

        /// <summary>
        /// Empty when there is no page context or selection. Items of other types in the shared
        /// list are filtered out.
        /// </summary>
        protected IEnumerable<T> selectedItems => PageContext?.SelectedItems?.OfType<T>() ?? Enumerable.Empty<T>();

        public Task CreateNew()
        {
            // The saved item passed to afterSave is ignored; the grid reloads its data instead.
            return editableService.CreateAndSaveAsync<T>(modalService, PageContext, afterSave: item => refreshAsync());
        }

        public Task EditSelected()
        {
            // Only the first selected item is edited, and nothing happens when none is selected.
            var item = selectedItems.FirstOrDefault();
            if (item == null)
                return Task.CompletedTask;
            return editableService.EditAndSaveAsync<T>(modalService, item, PageContext, afterSave: i => refreshAsync());
        }

        public Task DeleteSelected()
        {
            // Copied to a list because selectedItems reads SelectedItems lazily. Without the copy,
            // clearing the selection below would empty the set being deleted.
            var items = selectedItems.ToList();
            if (!items.Any())
                return Task.CompletedTask;

            // The options come from the first item's context. With one item, GetDeleteConfirm
            // gives an item-specific text; with more, the general DeleteConfirm text is used.
            // Without an editable, default options apply.
            var context = new EditableContext(items[0], PageContext.ModuleKey, false, () => PageContext);
            var options = PageContext.Editable?.GetOptions(context) ?? new EditableOptions();
            var message = items.Count == 1 ? options.GetDeleteConfirm(context) : options.DeleteConfirm;
            return modalService.ShowConfirmAsync("Potvrdit smazání", message, async button =>
            {
                // Only Yes deletes; the callback returns true for every button.
                if (button == ModalButtonType.Yes)
                {
                    foreach (var item in items)
                        PersistableHelper.DeleteDescendant(item);
                    PageContext.SelectedItems.Clear();
                    await refreshAsync();
                }
                return true;
            });
        }

        private async Task refreshAsync()
        {
            // grid is null before the first render. The grid refresh is then skipped, but the head
            // is still refreshed.
            if (grid != null)
                await grid.RefreshAsync(true);
            await refreshHead();
        }

        private Task refreshHead() => head?.Refresh() ?? Task.CompletedTask;

        /// <summary>
        /// The title and the buttons of the page, in their order.
        /// </summary>
        public RenderFragment RenderHead(IAdminPageService service) => builder =>
        {
            builder.OpenComponent<AdminPageHead>(0);
            // The content is built on each render of the head, so Refresh shows the buttons as
            // they stand against the current PageContext.
            builder.AddComponentParameter(1, nameof(AdminPageHead.ChildContent), (RenderFragment)(b =>
            {
                b.OpenElement(2, "div");
                b.AddAttribute(3, "class", "admin-page-head");
                b.AddContent(4, GetHead());
                if (PageContext != null)
                {
                    b.OpenElement(7, "div");
                    b.AddAttribute(8, "class", "admin-page-buttons");
                    // Buttons are ordered by Order. Each button's Render receives this page and
                    // its key, and the resulting fragment is applied to the page context.
                    foreach (var button in PageContext.Buttons.OrderBy(it => it.Value.Order))
                        b.AddContent(9, button.Value.Render(this, button.Key)(PageContext));
                    b.CloseElement();
                }
                b.CloseElement();
            }));
            builder.AddComponentReferenceCapture(10, c => head = (AdminPageHead)c);
            builder.CloseComponent();
        };

        /// <summary>
        /// A button running its action; not rendered when not Visible, disabled when not Enabled.
        /// </summary>
        public RenderFragment<AdminPageContext> RenderButton(string key, IAdminPageButton button) => context => builder =>
        {
            // A null Visible delegate means the button is always shown, and a null Enabled
            // delegate means it is always enabled.
            if (button.Visible != null && !button.Visible(context))
                return;
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "btn btn-primary admin-page-button admin-page-button-" + key);
            builder.AddAttribute(3, "title", button.Title);
            builder.AddAttribute(4, "disabled", button.Enabled != null && !button.Enabled(context));
            // A button without an Action does nothing when clicked.
            builder.AddAttribute(5, "onclick", (Func<Task>)(() => button.Action?.Invoke(context) ?? Task.CompletedTask));
            if (button.Icon != null)
            {
                builder.OpenElement(6, "i");
                builder.AddAttribute(7, "class", button.Icon.ToString());
                builder.CloseElement();
                builder.AddContent(8, " ");
            }
            builder.AddContent(9, button.Title);
            builder.CloseElement();
        };

        /// <summary>
        /// Items are compared by UUID rather than by reference, so an item the grid has reloaded
        /// still shows as selected.
        /// </summary>
        private bool isSelected(T item) => item != null && selectedItems.Any(it => it.UUID == item.UUID);

        private Task select(T item, bool selected)
        {
            // Removing first keeps at most one entry per UUID, and unchecking only removes.
            PageContext.SelectedItems.RemoveAll(it => it is T t && t.UUID == item.UUID);
            if (selected)
                PageContext.SelectedItems.Add(item);
            // Only the head is refreshed, because its buttons may depend on the selection; the
            // grid is not reloaded.
            return refreshHead();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The context holds no item, because the fields describe columns rather than a single
            // item. Before the page context exists, the module key falls back to the options.
            var context = new EditableContext(null, PageContext?.ModuleKey ?? Options?.ModuleKey, false, () => PageContext);
            // Without a page context or an editable, only the selection column is shown.
            var fields = PageContext?.Editable?.ListFields(context).ToList() ?? new List<EditableFieldInfo>();
            // The initial sort of the options is the default sort of its field.
            if (Options?.InitialSort != null)
            {
                // Example: an InitialSort whose first item is "Title" sets DefaultSort on the
                // field named Title; an unknown name is ignored.
                var sortField = fields.FirstOrDefault(it => it.Name == Options.InitialSort.Item1);
                if (sortField != null)
                    sortField.DefaultSort = Options.InitialSort.Item2;
            }

            builder.OpenComponent<DevContentGrid<T>>(0);
            if (Options != null)
            {
                builder.AddComponentParameter(1, nameof(DevGrid<T>.PageSize), Options.PageSize);
                builder.AddComponentParameter(2, nameof(DevGrid<T>.PagingType), Options.PagingType);
                if (Options.OnGetData != null)
                    builder.AddComponentParameter(3, nameof(DevGrid<T>.OnGetDataAsync), (Func<GetDataContext<T>, Task<IEnumerable<T>>>)(ctx => Options.OnGetData(devGridService, grid, ctx)));
            }
            builder.AddComponentParameter(4, nameof(DevGrid<T>.Columns), (RenderFragment)(b =>
            {
                b.OpenComponent<DevGridColumn<T>>(5);
                // The selection column has no title and cannot be sorted.
                b.AddComponentParameter(6, nameof(DevGridColumn<T>.Title), "");
                b.AddComponentParameter(7, nameof(DevGridColumn<T>.Sortable), false);
                b.AddComponentParameter(8, nameof(DevGridColumn<T>.ColumnTemplate), (RenderFragment<ColumnTemplateModel<T>>)(m => cb =>
                {
                    cb.OpenElement(9, "input");
                    cb.AddAttribute(10, "type", "checkbox");
                    cb.AddAttribute(11, "checked", isSelected(m.Item));
                    // A checkbox change carries a bool, and any other value counts as unchecked.
                    cb.AddAttribute(12, "onchange", (Func<ChangeEventArgs, Task>)(e => select(m.Item, e.Value is bool v && v)));
                    cb.CloseElement();
                }));
                b.CloseComponent();
                for (int i = 0; i < fields.Count; i++)
                    b.AddContent(13, razorHelper.GridColumn<T>(fields[i], createEditable: i == 0));
            }));
            // Sets grid once the grid component has rendered, which refreshAsync and OnGetData
            // depend on.
            builder.AddComponentReferenceCapture(14, c => grid = (DevContentGrid<T>)c);
            builder.CloseComponent();
        }
    }
}
