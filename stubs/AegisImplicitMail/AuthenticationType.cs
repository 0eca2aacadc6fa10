// Stands in for the AegisImplicitMail package (not served by any registry): how MimeMailer logs in.
namespace AegisImplicitMail
{
    public enum AuthenticationType
    {
        /// <summary>AUTH LOGIN with the user name and password in base64.</summary>
        Base64,
        /// <summary>No login.</summary>
        Disabled
    }
}
