/*
 * Holds the settings of one SMTP account and builds a configured SmtpClient from them; Port
 * defaults to 25.
 */
using System.Net;
using System.Net.Mail;

namespace Elvavex.Config
{
    /// <summary>
    /// One SMTP account.
    /// </summary>
    public class Smtp
    {
        public string Host { get; set; }

        public int Port { get; set; } = 25;

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool EnableSsl { get; set; }

        public SmtpClient ToSmtpClient()
        {
            var client = new SmtpClient(Host, Port) { EnableSsl = EnableSsl };
            // A null or empty UserName leaves Credentials unset, and Password is then ignored.
            if (!string.IsNullOrEmpty(UserName))
                client.Credentials = new NetworkCredential(UserName, Password);
            return client;
        }
    }
}
