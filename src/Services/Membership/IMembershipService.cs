/*
 * Returns the logged-in user for a site and a module key.
 */
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Membership
{
    public interface IMembershipService
    {
        IUser GetLoggedUser(string siteName, string modulekey);
    }
}
