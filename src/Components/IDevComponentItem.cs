/*
 * Marker interfaces for component items; the generic one exposes a fragment that renders a given
 * item.
 */
using Microsoft.AspNetCore.Components;

namespace Elvavex.Web.Components {
    /// <summary>
    /// Marks a component item.
    /// </summary>
    public interface IDevComponentItem {
    }

    public interface IDevComponentItem<TItem> : IDevComponentItem {
        RenderFragment<TItem> RenderFragment { get; }
    }
}
