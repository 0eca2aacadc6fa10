/*
 * Describes one outgoing mail: its message type, identifier, sender, subject, recipients and site,
 * with a body given as plain or HTML text or as a named view, plus attachment files and whether to
 * delete them afterwards.
 */
namespace Elvavex.Web.Config
{
    public interface IMailConfig
    {
        Models.Contents.Message.MessageTypeEnum MessageType { get; set; }
        string UUID { get; set; }
        string SenderAddress { get; set; }
        string Subject { get; set; }
        string RecipientAddresses { get; set; }
        string SiteName { get; set; }
        string MailViewName { get; set; } 
        bool IsHtml { get; set; } 
        string Text { get; set; } 
        string[] AttachmentFiles { get; set; }
        bool DeleteAtachmentsAfterSend { get; set; }
    }
}
