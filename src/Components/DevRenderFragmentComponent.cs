/*
 * Renders a fragment that GetContent produces asynchronously inside a dev-renderfragment element.
 * The fragment is fetched again on every parameter update.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace Elvavex.Web.Components;

public class DevRenderFragmentComponent : ComponentBase
{
    private RenderFragment content;

    [Parameter]
    public Func<Task<RenderFragment>> GetContent { get; set; }

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);

        var contentTask = GetContent?.Invoke();
        // A missing delegate, or one that returns a null task, leaves content null, so the element
        // renders empty.
        content = contentTask != null ? await contentTask : null;
        // The base call above rendered before the content was fetched.
        StateHasChanged();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dev-renderfragment");
        if (content != null)
        {
            builder.AddContent(1, content);
        }
        builder.CloseElement();
    }
}
