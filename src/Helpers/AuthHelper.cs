/*
 * Checks admin roles either on a principal or on a Blazor AuthenticationStateProvider. The
 * provider overloads block on the async authentication state through AsyncHelper and then hand the
 * resulting user to the principal overloads.
 */
using Elvavex.Helpers;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Principal;

namespace Elvavex.Web.Helpers
{
    public static class AuthHelper
    {
        public static bool IsSysAdmin(this AuthenticationStateProvider provider)
        {
            AuthenticationState state = AsyncHelper.AsyncResult(provider.GetAuthenticationStateAsync());
            return IsSysAdmin(state.User);
        }

        public static bool IsAdmin(this AuthenticationStateProvider provider, bool sysAdminTrue = true)
        {
            AuthenticationState state = AsyncHelper.AsyncResult(provider.GetAuthenticationStateAsync());
            return IsAdmin(state.User, sysAdminTrue);
        }

        public static IIdentity GetIdentity(this AuthenticationStateProvider provider)
        {
            AuthenticationState state = AsyncHelper.AsyncResult(provider.GetAuthenticationStateAsync());
            return state.User.Identity;
        }

        /// <summary>
        /// WebAdmin always counts as admin. SystemAdmin also counts unless sysAdminTrue is false,
        /// and a null user is never an admin.
        /// </summary>
        public static bool IsAdmin(this IPrincipal user, bool sysAdminTrue = true) => user != null && (user.IsInRole("WebAdmin") || (sysAdminTrue && user.IsInRole("SystemAdmin")));

        public static bool IsSysAdmin(this IPrincipal user) => user != null && user.IsInRole("SystemAdmin");
    }
}
