// Stands in for the AegisImplicitMail package (not served by any registry): how MimeMailer connects.
namespace AegisImplicitMail
{
    public enum SslMode
    {
        /// <summary>Implicit TLS: the connection is encrypted from its first byte (port 465).</summary>
        Ssl,
        /// <summary>A plain connection.</summary>
        Auto
    }
}
