namespace BlazorJavascriptIsolationExtensions {
    public delegate string PathFormatter(string assemblyName, string componentName, bool isExternalAssembly);
}
