/*
 * Listens on loopback at the given port from construction onward. A background loop accepts each
 * connection and serves it on its own task with a line-based dialogue. Each served connection
 * gathers its MAIL and RCPT lines and its DATA text into one buffer, enqueues it into Messages at
 * the lone dot, and clears it, so a second message on the same connection starts empty. Dispose
 * stops the listener, which ends the accept loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// A minimal SMTP server on 127.0.0.1 that accepts every message and keeps the envelope
    /// commands and the DATA text of each one.
    /// </summary>
    public class SmtpSink : IDisposable
    {
        private readonly TcpListener listener;

        public ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        public SmtpSink(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // The loop is started without awaiting and runs until the listener is stopped.
            _ = acceptAsync();
        }

        async Task acceptAsync()
        {
            try
            {
                while (true)
                {
                    // Once Stop is called, the pending accept throws ObjectDisposedException or
                    // SocketException, and the catches end the loop quietly.
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => serve(client));
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        void serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 sink ready");
                var message = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Upper-cased only for matching; the line as received is what gets stored.
                    var command = line.ToUpperInvariant();
                    if (command.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 end with <CRLF>.<CRLF>");
                        // Reads until a lone dot; lines are kept as sent. If the stream ends
                        // early, the partial text is still enqueued.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.AppendLine(line);
                        Messages.Enqueue(message.ToString());
                        message.Clear();
                        writer.WriteLine("250 queued");
                    }
                    else if (command.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        if (command.StartsWith("MAIL") || command.StartsWith("RCPT"))
                            message.AppendLine(line);
                        // Any other command, such as HELO or EHLO, gets 250 OK without being
                        // stored.
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
