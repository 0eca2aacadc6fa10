/*
 * Kinds of page: none, Razor, dynamic or internal.
 */
namespace Elvavex.Web.Models
{
    public enum PageType
    {
        None,
        Razor,
        Dynamic,
        Internal,
    }
}
