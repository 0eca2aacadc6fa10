// Stands in for the BlazorJavascriptIsolationExtensions package (not served by any registry): its PathFormatter.
namespace BlazorJavascriptIsolationExtensions {
    public delegate string PathFormatter(string assemblyName, string componentName, bool isExternalAssembly);
}
