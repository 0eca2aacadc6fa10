// Stands in for the BlazorJavascriptIsolationExtensions package (not served by any registry): its IAssemblyNameResolver.
using Microsoft.AspNetCore.Components;

namespace BlazorJavascriptIsolationExtensions {
    public interface IAssemblyNameResolver {
        string GetEntryAssembly();
        string GetComponentAssembly<TComponent>() where TComponent : ComponentBase;
        bool IsExternalAssembly<TComponent>() where TComponent : ComponentBase;
    }
}
