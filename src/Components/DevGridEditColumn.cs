/*
 * Renders a grid column whose cell content opens the row's item for editing, as a link, as a
 * button beside the value, or as plain text. ColumnTemplate is overridden so that reads always
 * return the built-in template, while writes store the caller's template in the base. That stored
 * template, or a default bold value when none is stored, is placed inside the edit control. A
 * click hands the item to the grid service's edit call. When the edit completes, the grid either
 * reloads its data or only re-renders, as ReloadGridAction chooses.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Elvavex.Contents;
using Microsoft.AspNetCore.Components.Web;
using static Elvavex.Helpers.PersistableHelper;
using Elvavex.Forms;
using Elvavex.Common;
using Microsoft.EntityFrameworkCore;
using Elvavex.Persistency;
using Elvavex.Helpers;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Elvavex.Web.Components
{
    public class DevGridEditColumn<TItem> : DevGridColumn<TItem> where TItem : ContentBase
    {
        [Inject]
        protected IModalService modalService { get; set; } = default!;

        [Inject]
        protected Web.Services.DevGridService devGridService { get; set; } = default!;

        [Parameter]
        public EditType EditButtonType { get; set; } = EditType.Link;

        [Parameter]
        public GridReloadAction ReloadGridAction { get; set; } = GridReloadAction.RefreshData;

        /// <summary>
        /// A template passed by the caller is kept in the base property and drawn by renderValue.
        /// It therefore ends up wrapped inside the edit link or button rather than replacing it.
        /// </summary>
        public override RenderFragment<ColumnTemplateModel<TItem>>? ColumnTemplate { get => colTemplate; set => base.ColumnTemplate = value; }

        public DevGridEditColumn() : base() { }

        protected async Task refreshGrid(ColumnTemplateModel<TItem> model)
        {
            // RefreshData reloads the grid's data and StateChange only asks it to re-render; any
            // other value leaves the grid unchanged.
            switch (ReloadGridAction)
            {
                case GridReloadAction.RefreshData: await model.Grid.RefreshAsync(true); break;
                case GridReloadAction.StateChange: await model.Grid.ChangeStateAsync(); break;
            }
        }

        /// <summary>
        /// Without a caller template, the formatted value goes into a "strong" element followed by
        /// a space.
        /// </summary>
        protected RenderFragment renderValue(ColumnTemplateModel<TItem> model) => base.ColumnTemplate == null ? (b) =>
        {
            b.OpenElement(0, "strong");
            b.AddContent(1, getValue(model.Item));
            b.CloseElement();
            b.AddContent(2, " ");
        } : base.ColumnTemplate(model);

        protected RenderFragment colTemplate(ColumnTemplateModel<TItem> model) => (builder) =>
        {
            // The cell content sits in a "hover-box" div inside an outer div.
            builder.OpenElement(3, "div");
            {
                builder.OpenElement(4, "div");
                {
                    builder.AddAttribute(5, "class", "hover-box");
                    switch (EditButtonType)
                    {
                        // Text mode shows only the value, with no edit action attached.
                        case EditType.Text:
                            builder.AddContent(6, renderValue(model));
                            break;
                        case EditType.Button:
                            builder.OpenElement(7, "button");
                            builder.AddAttribute(8, "class", "btn btn-primary");
                            builder.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async (e) =>
                            {
                                {
                                    // The completion callback refreshes the grid according to
                                    // ReloadGridAction; the third argument is passed as null.
                                    await devGridService.Edit(model.Item, async (m) =>
                                    {
                                        await refreshGrid(model);
                                    }, null);
                                }
                            }));
                            builder.AddContent(10, "edit");
                            builder.CloseElement();
                            builder.AddContent(11, " ");
                            builder.OpenElement(12, "span");
                            builder.AddContent(13, renderValue(model));
                            builder.CloseElement();
                            break;
                        case EditType.Link:
                            builder.OpenElement(14, "a");
                            // This href keeps the browser from navigating, so the click only runs
                            // the onclick handler that opens the editor.
                            builder.AddAttribute(15, "href", "javascript:void(0)");
                            builder.AddAttribute(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                            {
                                {
                                    await devGridService.Edit(model.Item, async (c) =>
                                    {
                                        await refreshGrid(model);
                                    }, null);
                                }
                            }));
                            // The value, or the caller's template, is the link text, so clicking
                            // the value itself starts the edit.
                            builder.AddContent(17, renderValue(model));
                            builder.CloseElement();
                            break;
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        };
    }
}
