using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;

namespace Elvavex.Web.Components.Admin
{
    /// <summary>
    /// Hosts the head of an admin page in the admin layout, so the page can re-render its head
    /// (e.g. the buttons after the selection changed) without the layout.
    /// </summary>
    public class AdminPageHead : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        public Task Refresh() => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent);
        }
    }
}
