/*
 * Tests of the host's diagnostics against the shared ExampleHost. Standard error writes are raised
 * as OnException events or passed on to the writer the service wraps. The debug log records only
 * while debugging is enabled and can be read and cleared through DebugHelper. ExceptionHelper
 * writes to the log file and ModalService.RunWithTry shows a failure in a dialog. waitForLog polls
 * the newest file under Logs/, because log entries reach the file a little after the call that
 * writes them.
 */
using Elvavex.Helpers;
using Elvavex.Web.Helpers;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Standard error notifications, the debug log and the exception helpers of the example host.
    /// </summary>
    [Collection("host")]
    public class DiagnosticsTests
    {
        /// <summary>
        /// The fixture shared by the "host" collection; xUnit passes it to the constructor.
        /// </summary>
        private readonly ExampleHost host;

        public DiagnosticsTests(ExampleHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The text of today's log file (Logs/ under the working directory), once it holds the text.
        /// </summary>
        private static string waitForLog(string text)
        {
            // Starts empty, so when no log file or matching text appears in time, the method
            // returns the last text it read, or an empty string.
            string log = "";
            // At most 50 tries 100 ms apart, about five seconds, ending early once the text is
            // found.
            for (var i = 0; i < 50 && !log.Contains(text); i++)
            {
                Thread.Sleep(100);
                // The newest *.log file by last write time is taken as today's log. Logs is
                // relative to the current working directory.
                var file = new DirectoryInfo("Logs").GetFiles("*.log").OrderByDescending(it => it.LastWriteTimeUtc).FirstOrDefault();
                if (file == null)
                    continue;
                // FileShare.ReadWrite lets the file be opened while the logger still holds it open
                // for writing.
                using var reader = new StreamReader(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                log = reader.ReadToEnd();
            }
            return log;
        }

        [Fact]
        public void StandardError_WritesReachOnException()
        {
            var notifications = host.Services.GetRequiredService<IExceptionNotificationService>();
            var seen = new List<string>();
            // Both the line write and the partial write are expected to come through as separate
            // strings.
            EventHandler<string> handler = (s, line) => { lock (seen) seen.Add(line); };
            notifications.OnException += handler;
            try
            {
                Console.Error.WriteLine("diagnostics: a line");
                Console.Error.Write("diagnostics: a part");
            }
            finally
            {
                // Unsubscribing in finally means that standard error writes from later tests never
                // reach this list.
                notifications.OnException -= handler;
            }

            Assert.Contains("diagnostics: a line", seen);
            Assert.Contains("diagnostics: a part", seen);
        }

        [Fact]
        public void StandardError_OtherWrites_ReachTheOriginalWriter()
        {
            var original = Console.Error;
            var decorated = new StringWriter();
            // Console.Error is replaced before the service is created, so the writer the service
            // passes output on to is this StringWriter.
            Console.SetError(decorated);
            try
            {
                var notifications = new ExceptionNotificationService();
                // A char, a char array and an empty WriteLine must all reach that writer, together
                // giving "xyz" plus the newline.
                notifications.Write('x');
                notifications.Write(new[] { 'y', 'z' });
                notifications.WriteLine();
            }
            finally
            {
                // Restores the process-wide standard error even if a write throws.
                Console.SetError(original);
            }

            Assert.Contains("xyz" + System.Environment.NewLine, decorated.ToString());
        }

        [Fact]
        public async Task DebugLog_RecordsWhileDebugIsAllowed_ShowsOnThePageAndClears()
        {
            // Clearing first means the page's log shows only the entries from this request.
            DebugHelper.ClearLog();
            var page = await host.CreateClient().GetStringAsync("/components");
            Assert.Contains("Debug component", page);
            // Each entry starts with an HH:mm:ss.fff time and names its source, here
            // DevDynamicPage logging its item count during OnInitialized.
            Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3} DevDynamicPage OnInitialized\( items.Count\(\) = 1 \)", page);

            DebugHelper.ClearLog();
            Assert.Equal("", DebugHelper.GetLog());

            var debug = (DebugService)host.Services.GetRequiredService<IDebugService>();
            // With the service disabled, Debug calls are dropped instead of being added to the
            // log.
            debug.IsEnabled = false;
            try
            {
                DebugHelper.Debug(this, "diagnostics: ignored");
                Assert.DoesNotContain("diagnostics: ignored", DebugHelper.GetLog());
            }
            finally
            {
                // Turned back on in finally, even when the assertion fails.
                debug.IsEnabled = true;
            }
        }

        [Fact]
        public void LogException_WritesMessageAndExceptionToTheLogFile_AndNeedsACategory()
        {
            // Reading host.Services makes sure the host, with its logging, is built before the
            // static helper writes.
            _ = host.Services;
            ExceptionHelper.LogException<DiagnosticsTests>(new InvalidOperationException("diagnostics: disk full"), "Import of {File} failed", "prices.csv");

            var log = waitForLog("diagnostics: disk full");
            Assert.Contains("[ERR] Import of \"prices.csv\" failed", log);
            Assert.Contains("System.InvalidOperationException: diagnostics: disk full", log);

            // A category that is only whitespace is refused, and the ArgumentException names the
            // category parameter.
            var ex = Assert.Throws<ArgumentException>(() => new Exception("x").LogException(" ", "message"));
            Assert.Equal("category", ex.ParamName);
        }

        [Fact]
        public async Task RunWithTry_ShowsTheExceptionAndLogsIt()
        {
            // The modal service is taken from a new scope, so the windows list starts empty and
            // Assert.Single sees only this failure.
            var modal = (ModalService)host.Services.CreateScope().ServiceProvider.GetRequiredService<IModalService>();

            // RunWithTry catches the exception instead of rethrowing it, so the await completes
            // normally.
            await modal.RunWithTry(() => throw new InvalidOperationException("diagnostics: save failed"));

            var window = Assert.Single(modal.Windows);
            // The dialog shows the exception message as its description, with the modal-error
            // class, and the full exception also goes to the log file.
            Assert.Equal("diagnostics: save failed", window.ModalOptions.Description);
            Assert.Equal("modal-error", window.ModalOptions.CssClass);
            Assert.Contains("System.InvalidOperationException: diagnostics: save failed", waitForLog("diagnostics: save failed"));
        }
    }
}
