/*
 * Signs users of the identity type T in and out, creates them, and reports who is logged in. Every
 * status check goes through getUser, which takes the principal from the current HTTP request when
 * there is one and otherwise from the AuthenticationStateProvider. Login resolves the typed name
 * or e-mail to a stored user, so the password sign-in, which looks users up by name, gets that
 * user's normalized name. Creation adds the user, then its roles, then optionally confirms its
 * e-mail, and throws at the first step that fails.
 */
using Microsoft.AspNetCore.Identity;
using System.Security.Claims;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Elvavex.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Elvavex.Contents;
using System.Security.Principal;
using Elvavex.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using System.Net.Mail;
using Elvavex.Web.Services.State;
using Elvavex.Web.Models;
using Microsoft.EntityFrameworkCore;
using Elvavex.Web.Helpers;
using System.Text;

namespace Elvavex.Web.Authentication
{
    /// <summary>
    /// Implementuje <see cref="IElvavexAuthService"/> pro MVC verzi.
    /// </summary>
    /// <typeparam name="T">Konkrétni user třída, která musí implementovat <see cref="IUser"/>.</typeparam>
    public class ElvavexAuthService<T> : IElvavexAuthService where T : class, IUser, new()
    {
        private SignInManager<T> signManager;
        private UserManager<T> userManager;
        AuthenticationStateProvider authProvider;
        private IHttpContextAccessor contextAccessor;

        public ElvavexAuthService(SignInManager<T> signManager, UserManager<T> userManager, AuthenticationStateProvider authProvider, IHttpContextAccessor contextAccessor)
        {
            this.signManager = signManager;
            this.userManager = userManager;
            this.authProvider = authProvider;
            this.contextAccessor = contextAccessor;
        }

        /// <summary>
        /// Without an HTTP context, for example inside an interactive component, the principal
        /// comes from the authentication state provider, whose task result is taken through
        /// AsyncHelper.AsyncResult. A missing state or user gives null.
        /// </summary>
        protected virtual IPrincipal getUser()
        {
            if (contextAccessor.HttpContext != null)
                return signManager.Context?.User;
            var authState = Elvavex.Helpers.AsyncHelper.AsyncResult(authProvider.GetAuthenticationStateAsync());
            if (authState != null && authState.User != null)
                return authState.User;
            return null;
        }

        protected bool hasMemberClaim()
        {
            // Membership is marked only by a claim of type
            // DefaultStateManager.MembershipClaimType. A principal that is not a ClaimsPrincipal
            // counts as having no such claim.
            return getUser() is ClaimsPrincipal cp ? cp.HasClaim(c => c.Type == DefaultStateManager.MembershipClaimType) : false;
        }

        public bool IsMemberLogged()
        {
            // IsMemberLogged and IsLogged split authenticated users by that claim, so at most one
            // of them is true: an authenticated principal with the claim is a member, and one
            // without it is a regular logged user.
            return (getUser().Identity?.IsAuthenticated ?? false) && hasMemberClaim();
        }

        public bool IsLogged()
        {
            return (getUser().Identity?.IsAuthenticated ?? false) && !hasMemberClaim();
        }

        public bool IsAdmin()
        {
            return AuthHelper.IsAdmin(getUser(),true);
        }

        public bool IsSysadmin()
        {
            return AuthHelper.IsSysAdmin(getUser());
        }

        public string LoggedUsername()
        {
            return getUser().Identity?.Name;
        }

        /// <summary>
        /// Metoda pro přihlášení uživatele na základě uživatelského jména a hesla
        /// </summary>
        /// <param name="user">Nalezený uživatel</param>
        /// <param name="userName">Uživatelské jméno</param>
        /// <param name="password">Heslo</param>
        /// <returns>Vrací výsledek přihlášení</returns>
        protected virtual Task<SignInResult> signInAsync(T user, string userName, string password)
            => signManager.PasswordSignInAsync(userName, password, isPersistent: true, lockoutOnFailure: false);

        /// <summary>
        /// Returns false instead of throwing. Any exception is logged and, during a request, stored
        /// in HttpContext.Items under "LoginError" so later code in the same request can read it.
        /// </summary>
        public virtual async Task<bool> LoginAsync(string userName, string password)
        {
            try
            {
                var user = await userManager.FindByNameAsync(userName);
                if (user == null)
                    user = await userManager.FindByEmailAsync(userName);
                // PasswordSignInAsync searches by user name, so the stored normalized name
                // replaces the input when they differ. For example, an input that matches only the
                // e-mail of a user whose NormalizedUserName is ADMIN is signed in as ADMIN.
                if (user != null && !string.IsNullOrEmpty(user.NormalizedUserName) && user.NormalizedUserName != userName)
                    userName = user.NormalizedUserName;
                if (user != null)
                {
                    await userManager.CheckPasswordAsync(user, password);
                }
                // An unknown user reaches the sign-in with the original input, where Identity
                // reports a failed result rather than throwing.
                var result = await signInAsync(user, userName, password);
                return result.Succeeded;
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(ex, "Authentication", "Chyba přihlášení: " + ex.Message);
                if (contextAccessor.HttpContext != null)
                    contextAccessor.HttpContext.Items["LoginError"] = ex;
                return false;
            }
        }

        /// <summary>
        /// Metoda pro odhlášení
        /// </summary>
        public virtual async Task LogoutAsync()
        {
            await signManager.SignOutAsync();
        }

        protected Exception createException(string msg, IEnumerable<IdentityError> errors)
        {
            // Builds one message: the given text on the first line, then each Identity error
            // description on its own line.
            var sb = new StringBuilder();
            sb.AppendLine(msg);
            foreach (var e in errors)
                sb.AppendLine(e.Description);
            return new Exception(sb.ToString());
        }

        public virtual async Task CreateUserAsync(string userName, string email, string name, string password, bool createConfirmed, params string[] roles)
        {
            // Only the user name is checked for duplicates here; other uniqueness rules are left
            // to CreateAsync, whose errors are all listed in the exception.
            var user = await userManager.FindByNameAsync(userName);
            if (user != null)
                throw new Exception($"User '{userName}' already exist.");
            user = new T();
            user.UserName = userName;
            user.Email = email;
            user.FullName = name;

            var result = await userManager.CreateAsync(user,password);
            if (!result.Succeeded)
                throw createException($"Cannot create user '{user.UserName}':", result.Errors);
            // Roles are added one at a time and the first failure throws; the user and any roles
            // added before it stay stored.
            foreach (var r in roles)
            {
                result = await userManager.AddToRoleAsync(user, r);
                if (!result.Succeeded)
                    throw createException($"Cannot add user '{user.UserName}' to role '{r}':", result.Errors);
            }

            // With createConfirmed, the confirmation token is generated and consumed at once, so
            // the account is confirmed without any message being sent.
            if (createConfirmed)
            {
                user = await userManager.FindByNameAsync(user.UserName);
                var token = await userManager.GenerateEmailConfirmationTokenAsync(user);
                result = await userManager.ConfirmEmailAsync(user,token);
                if (!result.Succeeded)
                    throw createException($"Cannot validate user '{user.UserName}':", result.Errors);
            }
        }
    }
}
