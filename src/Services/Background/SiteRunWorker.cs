/*
 * Every 10 minutes, under key SiteRun, reads the first address the hosting server listens on and
 * passes it to WebHelper.RecieveUrl; Startup does nothing.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace Elvavex.Web.Services.Background;

public class SiteRunWorker : IStartupTaskWorker
{
    public System.Threading.Tasks.Task RunAsync(BackgroundTasksService service, RunEventArgs e, System.Threading.CancellationToken cancelation)
    {
        // Any failure, such as First on an empty address list, is caught here, so the service loop
        // never logs it.
        try
        {
            // The server's own address, where the site answers.
            string url = Environment.GetService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Elvavex.Helpers.WebHelper.RecieveUrl(url);
        }
        catch (Exception ex)
        {
            ex.ToString();
        }
        return Task.CompletedTask;
    }

    public Task Startup(BackgroundTasksService service, RunEventArgs e, CancellationToken stoppingToken)
    {
        return Task.CompletedTask;
    }


    public TimeSpan Interval { get; } = TimeSpan.FromMinutes(10);
    public string Key { get; } = "SiteRun";
}
