/*
 * Sends the example's Welcome mail through MessageService and checks both the stored message
 * record and what an SMTP sink on the configured port received. SendMessage only stores a message
 * in the Waiting state; a background runner sends it later, so the tests poll the stored record
 * until its status changes. With no listener on the port, the runner retries and ends in Error,
 * and ResendMessages then sends at once. Tests in the "host" collection run in turn, so only one
 * SmtpSink holds the port at a time.
 */
using Elvavex.Helpers;
using Elvavex.Sites;
using Elvavex.Web.Config;
using Elvavex.Web.Models.Contents;
using Elvavex.Web.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Messages from the example's mail config (Sites/base/Mails/Welcome), sent in the
    /// background to the SMTP setting of Cms_Data/Config/SmtpConfig.json (127.0.0.1:2525).
    /// </summary>
    [Collection("host")]
    public class MailTests
    {
        /// <summary>
        /// Must equal the port in SmtpConfig.json, or the sink receives nothing.
        /// </summary>
        const int SmtpPort = 2525;

        private readonly ExampleHost host;

        public MailTests(ExampleHost host)
        {
            this.host = host;
        }

        static Site site() => new Site("base").AsActual();

        static MailConfig welcome() => new MailConfig(new Site("base"), "Welcome").AsActual();

        /// <summary>
        /// Model values that the Welcome mail reads. The address is built from the lowercased name.
        /// </summary>
        static Dictionary<string, object> model(string name) => new Dictionary<string, object> { ["Name"] = name, ["Email"] = name.ToLower() + "@example.test" };

        /// <summary>
        /// Reads the stored message until it has the status (the background runner passes every 5 s).
        /// </summary>
        static async Task<Message> waitForStatus(MessageService messages, string uuid, Message.StatusEnum status)
        {
            // 120 reads 500 ms apart give up after about 60 s, which spans many passes of the 5 s
            // runner.
            for (var i = 0; i < 120; i++)
            {
                var msg = messages.GetMessage(site(), uuid);
                if (msg.GetStatus() == status)
                    return msg;
                await Task.Delay(500);
            }
            throw new TimeoutException($"Message {uuid} did not reach status {status}.");
        }

        [Fact]
        public async Task SendMessage_StoresMessage_AndBackgroundSendDeliversIt()
        {
            // The sink is opened before sending, so the first background attempt finds a listener.
            using var sink = new SmtpSink(SmtpPort);
            using var scope = host.Services.CreateScope();
            var messages = scope.ServiceProvider.GetRequiredService<MessageService>();

            var msg = await messages.SendMessage(welcome(), model("Ann"));
            // Straight after SendMessage the stored status is still Waiting, so nothing was sent
            // inline.
            Assert.Equal(Message.StatusEnum.Waiting, messages.GetMessage(site(), msg.UUID).GetStatus());

            var sent = await waitForStatus(messages, msg.UUID, Message.StatusEnum.Sended);
            Assert.NotNull(sent.Sended);
            // Exactly one mail arrives. Its raw text shows the recipient from the model, the
            // configured sender, the subject filled with the name, an HTML body and the terms.txt
            // attachment.
            var mail = Assert.Single(sink.Messages);
            Assert.Contains("RCPT TO:<ann@example.test>", mail);
            Assert.Contains("From: noreply@example.test", mail);
            Assert.Contains("Subject: Welcome, Ann", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("name=terms.txt", mail);
        }

        [Fact]
        public async Task FailedSend_EndsInError_AndResendDeliversIt()
        {
            using var scope = host.Services.CreateScope();
            var messages = scope.ServiceProvider.GetRequiredService<MessageService>();

            // No sink listens: each of the 3 attempts fails.
            var msg = await messages.SendMessage(welcome(), model("Bob"));
            // Between attempts the message passes through SendingFailed, then reaches Error with
            // RetryCount 3 and an error text naming SmtpException.
            await waitForStatus(messages, msg.UUID, Message.StatusEnum.SendingFailed);
            var failed = await waitForStatus(messages, msg.UUID, Message.StatusEnum.Error);
            Assert.Equal(3, failed.RetryCount);
            Assert.Contains("SmtpException", failed.Error);

            using var sink = new SmtpSink(SmtpPort);
            // With the sink now listening, ResendMessages sends within the awaited call, so the
            // status reads Sended without polling.
            await messages.ResendMessages(site(), true);
            Assert.Equal(Message.StatusEnum.Sended, messages.GetMessage(site(), msg.UUID).GetStatus());
            Assert.Contains("RCPT TO:<bob@example.test>", Assert.Single(sink.Messages));
        }

        [Fact]
        public async Task SendMessage_WithoutRecipients_Throws()
        {
            using var scope = host.Services.CreateScope();
            var messages = scope.ServiceProvider.GetRequiredService<MessageService>();
            var cfg = welcome();
            // An empty recipient list makes SendMessage throw an ArgumentException whose ParamName
            // is RecipientAddresses.
            cfg.RecipientAddresses = "";

            var ex = await Assert.ThrowsAsync<ArgumentException>(() => messages.SendMessage(cfg, model("Cid")));
            Assert.Equal(nameof(IMailConfig.RecipientAddresses), ex.ParamName);
        }

        [Fact]
        public async Task PreviewMessage_RendersTheMailView_AndStatusEndpointAnswersOk()
        {
            using var scope = host.Services.CreateScope();
            // The preview renders without a model, so the name slot in the heading stays empty.
            var html = await scope.ServiceProvider.GetRequiredService<MessageService>().PreviewMessageAsync(welcome());
            Assert.Contains("<h1>Welcome, !</h1>", html);
            // The DevAdmin status endpoint answers with the plain text Ok.
            Assert.Equal("Ok", await host.CreateClient().GetStringAsync("/DevAdmin/Message/Status"));
        }
    }
}
