// Starts Blazor Server, which FrontHtmlService loads with autostart="false" and then calls
// startBlazor() (FrontScripts.DefaultBlazorStart). Later calls return the first start.
var blazorStarted = null;
function startBlazor() {
    if (!blazorStarted) blazorStarted = Blazor.start();
    return blazorStarted;
}
