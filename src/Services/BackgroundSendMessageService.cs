/*
 * Sends queued messages in the background and periodically resends stored ones for the "base"
 * site. AddMessage pushes a small entry onto a static stack shared by every instance. Each
 * RunAsync pops at most one entry, reloads the message by UUID and hands it to MessageService for
 * processing. After that, once more than ResendInterval has passed since the last resend, RunAsync
 * calls resendMessages. Startup runs that resend at once, and the resend time is kept in the
 * worker data carried on the RunEventArgs.
 */
using Elvavex.Helpers;
using Elvavex.Services;
using Elvavex.Sites;
using Elvavex.Web;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Contents;
using Elvavex.Web.Services.Background;
using System.Collections.Concurrent;

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Holds only the message UUID, not the message, so the message is read again when it is
    /// processed: later changes are picked up, and a message that can no longer be found is
    /// skipped.
    /// </summary>
    public class BackgroundMessage
    {
        internal string messageUUID;
        internal Site site;
        internal IMessageSender sender;
        internal int timeout;
        internal int retry;
    }

    public class BackgroundSendmessageService : IStartupTaskWorker
    {
        private class workerData
        {
            public DateTime LastResend { get; set; } = DateTime.MinValue;
        }
        public string Key { get; } = "BackgroundSendmessage";
        public TimeSpan Interval { get; } = TimeSpan.FromSeconds(10);
        public TimeSpan ResendInterval { get; } = TimeSpan.FromHours(1);
        /// <summary>
        /// Static stack, so entries are taken newest-first (LIFO), and every instance of the
        /// service draws from the same queue.
        /// </summary>
        protected internal static ConcurrentStack<BackgroundMessage> messageStack = new ConcurrentStack<BackgroundMessage>();
        /// <summary>
        /// A single slot that serialises pushes against the pop-and-process step, so a push waits
        /// while a message is being sent.
        /// </summary>
        private static SemaphoreSlim queueSemaphore = new SemaphoreSlim(1);
        private static bool schemaInitialized = false;
        private RepositoryService repositoryService;
        public BackgroundSendmessageService(RepositoryService repositoryService) {
            this.repositoryService = repositoryService;
        }
        protected internal static void AddMessage(Message msg, Site site, IMessageSender sender, int timeout, int retry)
        {
            // Synchronous wait: the caller's thread blocks until any message currently being
            // processed in RunAsync has finished.
            queueSemaphore.Wait();
            try
            {
                messageStack.Push(new BackgroundMessage()
                {
                    messageUUID = msg.UUID,
                    site = site,
                    sender = sender,
                    retry = retry,
                    timeout = timeout
                });

            }
            finally
            {
                queueSemaphore.Release();
            }
        }
        public async Task RunAsync(BackgroundTasksService service, RunEventArgs e, CancellationToken cancelation)
        {
            // Gives up after 100 ms if the stack is busy; this run then skips sending, but the
            // resend check below still runs.
            if (await queueSemaphore.WaitAsync(100,cancelation))
            {
                try
                {
                    // Pops at most one message per run, so a backlog of N entries takes N runs to
                    // drain.
                    if (messageStack.TryPop(out BackgroundMessage msg))
                    {
                        try
                        {
                            MessageService messageService = Environment.GetService<MessageService>();
                            var m = messageService.GetMessage(msg.site, msg.messageUUID);
                            if(m != null)
                            {
                                var ex = await messageService.processMessage(m, msg.site, msg.sender, msg.timeout, msg.retry);
                                // processMessage reports failure by returning an exception;
                                // rethrowing it sends the error down the same logging path as a
                                // thrown one.
                                if (ex != null) throw ex;
                            }
                        }
                        catch(Exception ex)
                        {
                            // A failed entry is logged and is not pushed back onto the stack.
                            LogHelper.LogException<BackgroundSendmessageService>(ex, "Error sending message '"+msg.messageUUID+"': " + ex.Message);
                        }
                    }
                }
                finally
                {
                    queueSemaphore.Release();
                }
            }
            // On a first run with the fresh workerData, LastResend is DateTime.MinValue, so the
            // difference exceeds one hour and a resend starts.
            var wd = e.GetWorkerData(new workerData());
            if (DateTime.Now.Subtract(wd.LastResend) > ResendInterval)
            {
                await resendMessages(e);
            }
        }

        public async Task Startup(BackgroundTasksService service, RunEventArgs e, CancellationToken stoppingToken)
        {
            await resendMessages(e);
        }
        private async Task resendMessages(RunEventArgs e)
        {
            // The timestamp is stored before the work runs, so a resend that fails still waits a
            // full ResendInterval before the next try.
            var data = ((workerData)e.WorkerData)??new workerData();
            data.LastResend = DateTime.Now;
            e.WorkerData = data;
            try
            {
                MessageService messageService = Environment.GetService<MessageService>();

                Site site = PersistableHelper.AsActual<Site>(new Site("base"), false);
                if (site != null)
                {
                    // The schema check runs once per process because the flag is static; it is set
                    // only after the try body completes, so a check that throws is repeated on the
                    // next resend.
                    if (!schemaInitialized)
                    {
                        repositoryService.CheckSchema<Message>(site.Repository, true);
                    }


                    await messageService.ResendMessages(site, false);
                }
                schemaInitialized = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException<BackgroundSendmessageService>(ex, "Error resending messages: " + ex.Message);
            }
        }
    }
}
