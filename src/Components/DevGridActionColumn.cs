/*
 * Renders a grid column of per-row action buttons: an add-child button that appears only in tree
 * grids, a delete button and an edit button. The row template is built in code and installed by
 * the constructor, so each row's context is captured in its click handlers. Delete and edit go
 * through the injected grid service. When the service signals completion, the optional AfterAction
 * hook decides whether the grid reloads its data.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Elvavex.Web.Models;
using static Elvavex.Helpers.PersistableHelper;


namespace Elvavex.Web.Components
{
    public class DevGridActionColumn<TItem> : DevGridColumn<TItem>
    {
        [Parameter]
        public string NewDescendantTitle { get; set; }

        [Parameter]
        public string DeleteTitle { get; set; }

        [Parameter]
        public string EditTitle { get; set; }

        /// <summary>
        /// Returning false disables that row's delete button; leaving this null keeps delete
        /// enabled for every row.
        /// </summary>
        [Parameter]
        public Func<ColumnTemplateModel<TItem>, bool> DeleteEnabled { get; set; }

        [Parameter]
        public Action<ColumnTemplateModel<TItem>> NewDescendat { get; set; }

        /// <summary>
        /// Runs after an edit or delete completes; returning false skips the grid refresh that
        /// would otherwise follow.
        /// </summary>
        [Parameter]
        public Func<ColumnTemplateModel<TItem>, ColumnActionType, Task<bool>> AfterAction { get; set; }

        [Inject]
        private Web.Services.DevGridService devGridService { get; set; } = default!;

        public DevGridActionColumn()
        {
            // Installs the code-built template as the default; a ColumnTemplate passed as a
            // parameter replaces it.
            ColumnTemplate = colTemplate;
        }

        protected virtual async Task editAction(ColumnTemplateModel<TItem> context)
        {
            await devGridService.Edit(context.Item, async (item) =>
            {
                // The refresh runs when no hook is set or when the hook returns true.
                if (AfterAction is null || await AfterAction(context, ColumnActionType.Edit))
                    await Grid.RefreshAsync(true);
            });
        }

        protected virtual async Task deleteAction(ColumnTemplateModel<TItem> context)
        {
            // The row item is wrapped in an editing context with its other parts left null, which
            // is the form this delete call takes.
            await devGridService.Delete<TItem>(new EditableContext(context.Item, null, null, null), async () =>
            {
                if (AfterAction is null || await AfterAction(context, ColumnActionType.Delete))
                    await Grid.RefreshAsync(true);
            }, null, null);
        }

        protected RenderFragment colTemplate(ColumnTemplateModel<TItem> context) => (builder) =>
        {
            // The add-child button is emitted only when the grid is shown as a tree. Its sequence
            // numbers are fixed, so toggling it does not shift the frames of the buttons after it.
            if (Grid.TreeStyle != GridTree.None)
            {
                builder.OpenElement(0, "button");
                builder.AddAttribute(1, "class", "btn float-right btn-sm");
                builder.AddAttribute(2, "title", NewDescendantTitle);
                // The click calls NewDescendat with the row's context.
                builder.AddAttribute(3, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => NewDescendat(context)));
                builder.OpenElement(4, "i");
                builder.AddAttribute(5, "class", Grid.IconPrefix + " " + Grid.IconPrefix + "-plus");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn float-right btn-sm");
            // Worked: with DeleteEnabled null the expression is !(true) = false, and Blazor leaves
            // a false boolean attribute off the element. A hook returning false gives true, so the
            // button is disabled.
            builder.AddAttribute(8, "disabled", !(DeleteEnabled?.Invoke(context) ?? true));
            builder.AddAttribute(9, "title", DeleteTitle);
            builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
            {
                {
                    await deleteAction(context);
                }
            }));
            builder.OpenElement(11, "i");
            builder.AddAttribute(12, "class", Grid.IconPrefix + " " + Grid.IconPrefix + "-trash");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n        ");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn float-right btn-sm");
            builder.AddAttribute(16, "title", EditTitle);
            builder.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
            {
                {
                    await editAction(context);
                }
            }));
            builder.AddMarkupContent(18, "<i class=\"fa fa-edit\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n\r\n    ");
        };
    }
}
