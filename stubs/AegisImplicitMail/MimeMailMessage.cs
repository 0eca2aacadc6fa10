// Stands in for the AegisImplicitMail package (not served by any registry): its mail message class.
using System.Net.Mail;

namespace AegisImplicitMail
{
    /// <summary>
    /// A System.Net.Mail message, so the same message can go to SmtpClient or MimeMailer.
    /// </summary>
    public class MimeMailMessage : MailMessage
    {
        public MimeMailMessage()
            : base()
        {
        }
    }
}
