namespace Elvavex.Microdata
{
    /// <summary>
    /// The person an article names as its author or publisher.
    /// </summary>
    public class AuthorJsonLd : PersonJsonLd
    {
    }
}
