/*
 * Holds a lock-guarded registry of periodic workers by key, with each worker's type, interval,
 * last run and carried data; BackgroundTasksService polls GetTaskForRun and updates the entries it
 * returns.
 */
using Elvavex.Helpers;

namespace Elvavex.Web.Services.Background;

public class BackgroundTasks
{
    protected Dictionary<string, taskInfo> tasks = new Dictionary<string, taskInfo>();

    protected internal class taskInfo
    {
        public bool Started { get; set; } = false;
        public Type WorkerType { get; set; }
        public DateTime LastRun {  get; set; }
        public TimeSpan Interval { get; set; }

        public object WorkerData { get; internal set; }
    }

    public BackgroundTasks(IEnumerable<IStartupTaskWorker> startupWorkers)
    {
        foreach(var s in startupWorkers)
        {
            try
            {
                // A duplicate key throws in AddWorker, and the empty catch skips that worker.
                AddWorker(s.Key, s.Interval, s, false, false);
            }
            catch { 
            
            }
        }
    }
      
    public int RunTasksDelay { get; set; } = 5 * 1000;
    public bool Disabled { get; set; } = true;
    
    protected internal virtual IEnumerable<taskInfo> GetTaskForRun(DateTime time)
    {
        lock (tasks) { 
            // Unstarted entries are always due; started ones are due once more than Interval has
            // passed since LastRun, e.g. 10 min 3 s against an Interval of 10 min.
            var items = tasks.Values.Where(it => !it.Started || time.Subtract(it.LastRun) > it.Interval).ToArray();
            return items;
        }
    }

    public void AddWorker(string key, TimeSpan interval, ITaskWorker worker, bool runAfterAdd = false, bool replaceExisting = false)
    {
        lock (tasks)
        {
            if (tasks.ContainsKey(key) && !replaceExisting)
                throw new Exception("Task with key '"+ key+ "' is already registered.");

            tasks.SetValue(key, new taskInfo()
            {
                WorkerType = worker.GetType(),
                LastRun = runAfterAdd? DateTime.MinValue : DateTime.Now,
                Interval = interval
            });
        }
    }
}
