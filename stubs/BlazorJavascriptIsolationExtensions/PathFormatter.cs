// Stands in for the BlazorJavascriptIsolationExtensions package (not served by any registry): its PathFormatter (kept from the first commit).
namespace BlazorJavascriptIsolationExtensions {
    public delegate string PathFormatter(string assemblyName, string componentName, bool isExternalAssembly);
}
