/*
 * Runs a hosted polling loop: each pass asks BackgroundTasks for due entries, resolves each worker
 * by its stored type and awaits it in turn, so a slow worker delays the rest. WorkerData travels
 * through RunEventArgs and is written back to the entry after each call that does not throw.
 */
namespace Elvavex.Web.Services.Background;


public class BackgroundTasksService : BackgroundService
{
    BackgroundTasks backgroundTasks;

    public BackgroundTasksService(BackgroundTasks backgroundTasks)
    {
        this.backgroundTasks = backgroundTasks;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // Disabled starts true, so nothing runs until it is cleared.
            if (!backgroundTasks.Disabled)
            {
                DateTime time = DateTime.Now;
                var tasks = backgroundTasks.GetTaskForRun(time);

                foreach (var t in tasks)
                {
                    try
                    {
                        RunEventArgs args = new RunEventArgs()
                        {
                            WorkerData = t.WorkerData,
                            LastRun = t.LastRun,
                        };

                        var worker = (ITaskWorker)Environment.GetService(t.WorkerType);
                        if (worker == null) throw new Exception("Worker service '" + t.WorkerType?.Name + "' is not registered in DI.");

                        if (!t.Started)
                        {
                            // Set before the await, so a failing Startup is not retried.
                            t.Started = true;
                            await worker.Startup(this, args, stoppingToken);
                        }
                        else
                        {
                            // Set before the run, so a failing or slow run still waits a full
                            // Interval; args already holds the previous LastRun.
                            t.LastRun = DateTime.Now; //before run
                            await worker.RunAsync(this, args, stoppingToken);
                        }                        

                        t.WorkerData = args.WorkerData; //store         
                    }
                    catch (Exception ex)
                    {
                        Helpers.ExceptionHelper.LogException(ex, $"Error in backround task '{t.WorkerType?.Name}': {ex.Message} ");
                    }
                }
            }
            // The delay ends when shutdown is requested.
            await Task.Delay(backgroundTasks.RunTasksDelay, stoppingToken);
        }
    }    
}

public class RunEventArgs
{
    public object WorkerData { get; set; }
    public DateTime LastRun { get; internal set; }

    public T GetWorkerData<T>(T empty)
    {
        // A null value is replaced by empty, which is then stored back with the entry; a stored
        // value of another type makes the cast throw.
        if (WorkerData == null)
            WorkerData = empty;
        return(T)WorkerData;
    }
}
