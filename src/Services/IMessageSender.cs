/*
 * Sends messages of one type for a site, with a priority and a prior check of whether a message
 * can be sent.
 */
using Elvavex.Sites;
using Elvavex.Web.Models.Contents;

namespace Elvavex.Web.Services;

public interface IMessageSender
{
    Message.MessageTypeEnum MessageType { get; }

    int Priority { get; }

    bool CanSendMessage(Message msg, Site site);
    bool SendMessage(Message msg, Site site);
}
