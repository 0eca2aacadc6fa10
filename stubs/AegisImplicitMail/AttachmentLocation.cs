// Stands in for the AegisImplicitMail package (not served by any registry): where an attachment is shown.
namespace AegisImplicitMail
{
    public enum AttachmentLocation
    {
        Inline,
        Attachment
    }
}
