using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components {
    public interface IDevComponentItem<TItem> : IDevComponentItem {
        RenderFragment<TItem> RenderFragment { get; }
    }
}
