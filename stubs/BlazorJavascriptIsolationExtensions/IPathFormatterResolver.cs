using Microsoft.AspNetCore.Components;

namespace BlazorJavascriptIsolationExtensions {
    public interface IPathFormatterResolver {
        PathFormatter ResolvePathFormatter<TComponent>() where TComponent : ComponentBase;
    }
}
