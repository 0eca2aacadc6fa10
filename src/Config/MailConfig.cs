using Elvavex.Sites;
using Elvavex.Web.Models.Contents;

namespace Elvavex.Web.Config
{
    /// <summary>
    /// A stored mail of a site ({site}/Mails/{name}/mail.json); its data file is the Razor view of
    /// the mail body.
    /// </summary>
    public class MailConfig : SitePersistableBase, IMailConfig
    {
        public MailConfig() { }

        public MailConfig(Site site, string name) : base(site, name) { }

        public Message.MessageTypeEnum MessageType { get; set; } = Message.MessageTypeEnum.Email;
        public string SenderAddress { get; set; }
        public string Subject { get; set; }
        public string RecipientAddresses { get; set; }
        public string MailViewName { get; set; }
        public bool IsHtml { get; set; } = true;
        public string Text { get; set; }
        public string[] AttachmentFiles { get; set; }
        public bool DeleteAtachmentsAfterSend { get; set; }
    }
}
