/*
 * Whether a page URL is static or dynamic.
 */
namespace Elvavex.Web.Models
{
    public enum PageUrlType
    {
        Static,
        Dynamic
    }
}
