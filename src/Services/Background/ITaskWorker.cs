/*
 * Background worker with a startup step and a run step, each given the background service, event
 * arguments and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Elvavex.Web.Services.Background;
public interface ITaskWorker
{
    Task RunAsync(BackgroundTasksService service, RunEventArgs e, CancellationToken cancelation);
    Task Startup(BackgroundTasksService service, RunEventArgs e, CancellationToken stoppingToken);
}
