/*
 * Renders a grid column whose cells are drawn from a field description. The constructor sets a
 * template that asks the injected razor helper to build each cell from the row model and Field.
 * The column also carries a ReloadGridAction choice and a helper that applies it, either reloading
 * the grid's data or only re-rendering it.
 */
using Elvavex.Common;
using Elvavex.Contents;
using Elvavex.Forms;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Web.Components.Admin;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using static Elvavex.Helpers.PersistableHelper;


namespace Elvavex.Web.Components
{
    public class DevGridFieldColumn<TItem> : DevGridColumn<TItem>
    {
        [Inject]
        protected IModalService modalService { get; set; } = default!;

        [Inject]
        protected DevGridService devGridService { get; set; } = default!;

        [Inject]
        protected ImageService imageService { get; set; } = default!;

        [Parameter]
        public EditableFieldInfo Field { get; set; } = default!;

        [Parameter]
        public GridReloadAction ReloadGridAction { get; set; } = GridReloadAction.RefreshData;

        public DevGridFieldColumn() : base()
        {
            // The lambda reads Field when each cell renders, so it uses the Field parameter set
            // after construction.
            ColumnTemplate = m => razorHelper.GridColTemplate(m, Field);
        }

        protected async Task refreshGrid(ColumnTemplateModel<TItem> model)
        {
            // Values other than RefreshData and StateChange do nothing.
            switch (ReloadGridAction)
            {
                case GridReloadAction.RefreshData: await model.Grid.RefreshAsync(true); break;
                case GridReloadAction.StateChange: await model.Grid.ChangeStateAsync(); break;
            }
        }
    }
}
