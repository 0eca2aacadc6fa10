// Stands in for the BlazorJavascriptIsolationExtensions package (not served by any registry): its IPathFormatterResolver.
using Microsoft.AspNetCore.Components;

namespace BlazorJavascriptIsolationExtensions {
    public interface IPathFormatterResolver {
        PathFormatter ResolvePathFormatter<TComponent>() where TComponent : ComponentBase;
    }
}
