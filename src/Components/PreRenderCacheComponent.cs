/*
 * Renders nothing: its BuildRenderTree override adds no frames, so each instance produces no
 * markup.
 */
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elvavex.Web.Components;

public class PreRenderCacheComponent : Microsoft.AspNetCore.Components.ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
