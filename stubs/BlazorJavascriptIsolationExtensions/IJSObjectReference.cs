// Stands in for the BlazorJavascriptIsolationExtensions package (not served by any registry): its IJSObjectReference.
using System;
using Microsoft.AspNetCore.Components;

namespace BlazorJavascriptIsolationExtensions {
    public interface IJSObjectReference<T> : Microsoft.JSInterop.IJSObjectReference, IAsyncDisposable where T : ComponentBase {
        object Exports { get; }
    }
}
