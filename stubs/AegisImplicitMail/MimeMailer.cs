// Stands in for the AegisImplicitMail package (not served by any registry): its SMTP client for
// implicit TLS (port 465), which System.Net.Mail.SmtpClient does not speak.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace AegisImplicitMail
{
    /// <summary>
    /// Sends a message synchronously over SMTP. The outcome is reported through SendCompleted,
    /// raised once before SendMail returns, with Error set when the send failed.
    /// </summary>
    public class MimeMailer
    {
        private readonly string host;
        private readonly int port;

        public MimeMailer(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public string User { get; set; }
        public string Password { get; set; }
        public AuthenticationType AuthenticationMode { get; set; }
        public SslMode SslType { get; set; }

        public event SendCompletedEventHandler SendCompleted;

        public void SendMail(MailMessage message)
        {
            Exception error = null;
            try
            {
                send(message);
            }
            catch (Exception e)
            {
                error = e;
            }
            SendCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, message));
        }

        private void send(MailMessage message)
        {
            var lines = toMimeLines(message);

            using (var tcp = new TcpClient(host, port))
            {
                Stream stream = tcp.GetStream();
                if (SslType == SslMode.Ssl)
                {
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsClient(host);
                    stream = ssl;
                }

                using (stream)
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
                {
                    expect(reader, 220);
                    command(reader, writer, "EHLO " + Dns.GetHostName(), 250);
                    if (AuthenticationMode == AuthenticationType.Base64)
                    {
                        command(reader, writer, "AUTH LOGIN", 334);
                        command(reader, writer, Convert.ToBase64String(Encoding.UTF8.GetBytes(User ?? "")), 334);
                        command(reader, writer, Convert.ToBase64String(Encoding.UTF8.GetBytes(Password ?? "")), 235);
                    }
                    command(reader, writer, "MAIL FROM:<" + message.From.Address + ">", 250);
                    foreach (var to in message.To.Concat(message.CC).Concat(message.Bcc))
                        command(reader, writer, "RCPT TO:<" + to.Address + ">", 250);
                    command(reader, writer, "DATA", 354);
                    // Lines starting with a dot get a second one, so none ends the data early.
                    foreach (var line in lines)
                        writer.WriteLine(line.StartsWith('.') ? "." + line : line);
                    command(reader, writer, ".", 250);
                    command(reader, writer, "QUIT", 221);
                }
            }
        }

        /// <summary>
        /// The MIME text of the message as System.Net.Mail writes it to a pickup directory, without
        /// the X-Sender/X-Receiver envelope lines it puts in front.
        /// </summary>
        private static string[] toMimeLines(MailMessage message)
        {
            var dir = Directory.CreateTempSubdirectory("mimemailer-");
            try
            {
                using (var client = new SmtpClient()
                {
                    DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
                    PickupDirectoryLocation = dir.FullName
                })
                {
                    client.Send(message);
                }
                var text = File.ReadAllText(dir.GetFiles().Single().FullName);
                if (text.EndsWith("\r\n"))
                    text = text.Substring(0, text.Length - 2);
                return text.Split("\r\n")
                    .SkipWhile(it => it.StartsWith("X-Sender:") || it.StartsWith("X-Receiver:"))
                    .ToArray();
            }
            finally
            {
                dir.Delete(true);
            }
        }

        private static void command(StreamReader reader, StreamWriter writer, string line, int expectedCode)
        {
            writer.WriteLine(line);
            expect(reader, expectedCode);
        }

        /// <summary>
        /// Reads one reply (all its lines) and throws when its class (2xx, 3xx...) differs from the
        /// expected code's.
        /// </summary>
        private static void expect(StreamReader reader, int expectedCode)
        {
            var reply = new StringBuilder();
            string line;
            do
            {
                line = reader.ReadLine() ?? throw new SmtpException("The SMTP server closed the connection.");
                reply.AppendLine(line);
            }
            while (line.Length > 3 && line[3] == '-');

            if (line.Length < 3 || !int.TryParse(line.Substring(0, 3), out var code) || code / 100 != expectedCode / 100)
                throw new SmtpException("Unexpected SMTP reply: " + reply.ToString().Trim());
        }
    }
}
