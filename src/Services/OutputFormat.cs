/*
 * Image output formats: undefined, same as source, or WebP.
 */
namespace Elvavex.Web.Services
{
    public enum OutputFormat
    {
        Undefined,
        AsSource,
        WebP
    }
}
