/*
 * Runs the perf-stats worker that is registered as a startup task, then reads the daily CSV it
 * writes under App_Data. The test expects the header as the first line and a line stamped with
 * today's date as the last.
 */
using Elvavex.Web.Services;
using Elvavex.Web.Services.Background;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// The perf-stats worker that AddPerfStats hands to the background runner (the runner itself
    /// sends the mails of MailTests).
    /// </summary>
    [Collection("host")]
    public class BackgroundTests
    {
        private readonly ExampleHost host;

        public BackgroundTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task PerfStats_AppendsALineToTheDailyCsv()
        {
            var worker = host.Services.GetServices<IStartupTaskWorker>().OfType<PerfStatsService>().Single();
            // Startup is called before RunAsync, in the order the runner uses, with a null sender.
            await worker.Startup(null, new RunEventArgs(), CancellationToken.None);
            await worker.RunAsync(null, new RunEventArgs(), CancellationToken.None);

            // The file is named by the local date, so each day has one file and the newest line is
            // at its end.
            var lines = File.ReadAllLines(Path.Combine(host.Root, "App_Data", "logs", "stats", $"perf-stats-{DateTime.Now:yyyy-MM-dd}.csv"));
            Assert.StartsWith("Time;PrivateMemory;", lines[0]);
            Assert.StartsWith(DateTime.Now.ToString("dd.MM.yyyy"), lines[^1]);
        }
    }
}
