// Stands in for the AegisImplicitMail package (not served by any registry): its attachment class.
using System.IO;
using System.Net.Mail;

namespace AegisImplicitMail
{
    /// <summary>
    /// A System.Net.Mail attachment whose Location decides whether it is shown inline (referenced
    /// from the HTML body as cid:ContentId) or as a separate file.
    /// </summary>
    public class MimeAttachment : Attachment
    {
        public MimeAttachment(Stream content, string name, AttachmentLocation location)
            : base(content, name)
        {
            Location = location;
        }

        public MimeAttachment(string fileName)
            : base(fileName)
        {
            Location = AttachmentLocation.Attachment;
        }

        public AttachmentLocation Location
        {
            get => ContentDisposition.Inline ? AttachmentLocation.Inline : AttachmentLocation.Attachment;
            set => ContentDisposition.Inline = value == AttachmentLocation.Inline;
        }
    }
}
