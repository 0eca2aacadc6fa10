/*
 * Defines one button for a DevGrid action bar: it renders nothing itself and, once initialized,
 * registers with the grid it receives as a cascading value, which draws it from these parameters.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components
{
    public class DevGridAction<TItem> : ComponentBase
    {
        [CascadingParameter]
        private DevGrid<TItem> Grid { get; set; }

        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public string ClassName { get; set; }

        [Parameter]
        public Func<bool> VisibleEvent { get; set; }

        [Parameter]
        public Func<bool> EnabledEvent { get; set; }

        [Parameter]
        public Func<DevGrid<TItem>, Task> OnAction { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Grid is only set when the component sits inside a DevGrid's content.
            Grid.AddAction(this);
        }

    }
}
