/*
 * Content record for an outgoing email or SMS, with message type and delivery status stored as
 * nullable integers that map onto the nested enums.
 */
using Elvavex.Contents;
using Elvavex.Helpers;
using System;
namespace Elvavex.Web.Models.Contents
{
   public class Message : ContentBase
   {
      /// <summary>
      /// Status holds these numbers and GetStatus casts them directly, so a stored number outside
      /// the list yields an undefined enum value rather than failing.
      /// </summary>
      public enum StatusEnum { Unknown = 0, New = 10, Waiting = 15, Processing = 20, SendingFailed = 25, Sended = 30, Error = 40 }
      /// <summary>
      /// A null Status reads as Unknown (0).
      /// </summary>
      public StatusEnum GetStatus() { return (StatusEnum)(Status ?? 0); }
      public enum MessageTypeEnum { Email = 10, SMS = 20 }

      public override int Priority => 2;
      /// <summary>
      /// Passes the name "Message" to ContentBase and sets the "base" repository for every message.
      /// </summary>
      public Message() : base("Message")
      {
         Repository = "base";
      }

      public virtual string Subject { get; set; }
      public virtual string Sender { get; set; }
      public virtual string Recipients { get; set; }
      public virtual int? MessageType { get; set; }
      public virtual string Text { get; set; }
      public virtual int? Status { get; set; }
      public virtual DateTime? Sended { get; set; }
      public virtual string Error { get; set; }
      public virtual int? RetryCount { get; set; }
      public virtual DateTime? LastRetry { get; set; }
      public virtual string SiteName { get; set; }
      public virtual bool? IsHtml { get; set; }
      public virtual string AttachmentFiles { get; set; }
      public virtual bool? DeleteAtachmentsAfterSend { get; set; }

      /// <summary>
      /// nastaveni SMTP
      /// </summary>
      public virtual string ConfigUUID { get; set; }

   }
}
