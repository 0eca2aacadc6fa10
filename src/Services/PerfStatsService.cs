/*
 * Background startup worker that, every Interval (one minute by default), appends one
 * semicolon-separated row of the current process's memory and CPU figures to a daily CSV file
 * under the data path. Startup creates the stats directory. RunAsync opens or creates the day's
 * file and writes a header first when needed. The options object also holds the previous file,
 * time and CPU seconds, which each run reads and then overwrites to compute recent CPU usage.
 */
using Elvavex.Web.Services.Background;
using Microsoft.AspNetCore.Components;
using System.Diagnostics;

namespace Elvavex.Web.Services
{
    public class PerfStatsOptions
    {
        public TimeSpan Interval { get; set; } = TimeSpan.FromMinutes(1);
        public string StatsRelativePath { get; set; } = "/logs/stats";

        /// <summary>
        /// State carried from one run to the next; lastTime at MinValue marks that no run has
        /// happened yet.
        /// </summary>
        internal string lastFile;
        internal DateTime lastTime = DateTime.MinValue;
        internal double lastUsage = 0;

    }

    public class PerfStatsService : IStartupTaskWorker
    {
        private PerfStatsOptions options;

        public TimeSpan Interval => options.Interval;
        public string Key => "PerfStatsBackroundWorker";

        public PerfStatsService(PerfStatsOptions options)
        {
            this.options = options;
        }

        private StreamWriter openLogFile()
        {
            var dt = DateTime.Now;
            // One file per local day, so a run after midnight starts a new file with a fresh
            // header.
            var filePath = $"perf-stats-{dt:yyyy-MM-dd}.csv";
            filePath = options.StatsRelativePath.TrimEnd("/ ".ToCharArray()) + "/" + filePath;
            filePath = Environment.Current.MapDataPath(filePath);

            // The header is written only for a file that was not used on the previous run and does
            // not exist yet. A file already written to is not checked on disk again.
            var isNewFile = options.lastFile != filePath && !File.Exists(filePath);

            var res = File.AppendText(filePath);
            if (isNewFile)
            {
                res.Write("Time;");
                res.Write($"PrivateMemory;");
                res.Write($"WorkingSet;");
                res.Write($"WorkingSetPeak;");
                res.Write($"VirtualMemory;");
                res.Write($"VirtualMemoryPeak;");
                res.Write($"GC memory;");

                res.Write($"RunningTime(s);");
                res.Write($"TotalProcessorTime(s);");
                res.Write($"UserProcessorTime(s);");

                res.Write($"CPUUsageTotal(%);");
                res.WriteLine($"CPUUsageLast(%);");
            }
            options.lastFile = filePath;

            return res;
        }


        public async Task RunAsync(BackgroundTasksService service, RunEventArgs e, CancellationToken cancelation)
        {
            await Task.Yield();

            var time = DateTime.Now;

            // get process statistics
            using var process = Process.GetCurrentProcess();

            var runningTime = DateTime.Now.Subtract(process.StartTime);

            using (StreamWriter tw = openLogFile())
            {
                tw.Write($"{time.ToString("dd.MM.yyyy HH:mm:ss")};");

                tw.Write($"{process.PrivateMemorySize64};");

                tw.Write($"{process.WorkingSet64};");
                tw.Write($"{process.PeakWorkingSet64};");

                tw.Write($"{process.VirtualMemorySize64};");
                tw.Write($"{process.PeakVirtualMemorySize64};");

                // Passing true forces a garbage collection before measuring.
                tw.Write($"{GC.GetTotalMemory(true)};");              

                tw.Write($"{runningTime.TotalSeconds};");
                tw.Write($"{process.TotalProcessorTime.TotalSeconds};");
                tw.Write($"{process.UserProcessorTime.TotalSeconds};");

                // Average since process start: 30 s of processor time over 600 s running gives
                // 5.0%. With several cores it can exceed 100.
                tw.Write($"{(100 * process.TotalProcessorTime.TotalSeconds / (runningTime.TotalSeconds)).ToString("N1")}%;");

                if (options.lastTime > DateTime.MinValue)
                {
                    // Usage since the previous run: processor time rising from 30 to 36 s over 60
                    // s gives 10.0%.
                    var last = 100 * (process.TotalProcessorTime.TotalSeconds - options.lastUsage) / (time.Subtract(options.lastTime).TotalSeconds);
                    tw.Write($"{last.ToString("N1")}%;");
                }
                else
                    tw.Write($"0%;");

                options.lastTime = time;
                options.lastUsage = process.TotalProcessorTime.TotalSeconds;

                tw.WriteLine();

                tw.Flush();
            }
        }

        public Task Startup(BackgroundTasksService service, RunEventArgs e, CancellationToken stoppingToken)
        {
            var path = Environment.Current.MapDataPath(options.StatsRelativePath);
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            return Task.CompletedTask;
        }
    }
}
