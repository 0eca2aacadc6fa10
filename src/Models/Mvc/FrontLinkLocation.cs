/*
 * Where a front-end link is placed: the head or the body.
 */
namespace Elvavex.Web.Models.Mvc
{
    public enum FrontLinkLocation
    {
        Head,
        Body
    }
}
