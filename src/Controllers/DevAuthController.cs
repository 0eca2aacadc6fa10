/*
 * Serves the login, logout and admin-creation endpoints on top of IElvavexAuthService, plus a text
 * report of the current authentication state. The login form posts to PostLogin, which asks the
 * service to log in. On failure it sends the user back to the referring page with loginError=1,
 * and on success it goes to a local redirect target. Logout signs out through the service and also
 * clears the external Identity scheme. LoginModel carries the login form fields and their
 * validation messages for the view.
 */
using Elvavex.Authentication;
using Elvavex.Web.Helpers;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Elvavex.Web.Controllers
{
    /// <summary>
    /// Actions are reached by name under the controller, for example Auth/Info. Routes that start
    /// with a slash, such as /login, are absolute and ignore this prefix.
    /// </summary>
    [Route("[controller]/[action]")]
    public class AuthController : Controller
    {
        private IElvavexAuthService authService;
        public AuthController(IElvavexAuthService authService)
        {
            this.authService = authService;
        }

        public IActionResult Info()
        {
            // Shows the user name from the HttpContext principal next to what the auth service
            // reports, so the two sources can be compared side by side.
            return Content($@"HttpContext user: {HttpContext.User?.Identity?.Name} <br/>
Auth.IsLogged: {authService.IsLogged()} <br />
Auth.IsAdmin: {authService.IsAdmin()} <br />
Auth.Username: {authService.LoggedUsername()} <br />");
        }

        [HttpGet]
        [Route("")]
        [Route("/prihlasit")]
        [Route("/login")]
        public IActionResult Login(string successRedirect = null)
        {
            LoginModel model = new LoginModel();
            return View(model);
        }

        /// <summary>
        /// Order = -1 makes this route win over routes with the default order 0 when both match the
        /// same path.
        /// </summary>
        [HttpPost]
        [Route("/post-login", Order = -1)]
        public async Task<IActionResult> PostLogin([FromForm] string username, [FromForm] string password, [FromQuery] string redirect = null)
        {
            // On a failed login the user goes back to the page the form was posted from.
            // UrlHelper.ChangeUrl adds or replaces loginError=1 and keeps that page's other query
            // values. Without a Referer header, the site root gets the flag instead.
            if (! await authService.LoginAsync(username, password))
            {
                string referer = Request.Headers["Referer"];
                if (!string.IsNullOrEmpty(referer))
                {
                    return Redirect(UrlHelper.ChangeUrl(referer, null, new { loginError = 1 }));
                }
                return Redirect("/?loginError=1");
            }
            // Only a non-empty local URL is followed. Anything else, such as an absolute external
            // address, falls back to the root.
            return Redirect(!string.IsNullOrEmpty(redirect) && Url.IsLocalUrl(redirect) ? redirect : "/");
        }

        [Route("")]
        [Route("/logout")]
        public async Task<IActionResult> Logout(string redirect = null)
        {
            await authService.LogoutAsync();
            // Besides the service logout, this also signs out the external Identity scheme, so
            // state left by an external login is cleared too.
            await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
            return Redirect(!string.IsNullOrEmpty(redirect) && Url.IsLocalUrl(redirect) ? redirect : "/");
        }

        /// <summary>
        /// Only callers in the SystemAdmin role may use this. The new user is created as an admin
        /// with the WebAdmin role, which AuthHelper.IsAdmin accepts.
        /// </summary>
        [Authorize(Roles = "SystemAdmin")]
        [HttpPost]
        public async Task<IActionResult> CreateAdmin([FromForm] string username, [FromForm] string email, [FromForm] string name, [FromForm] string password)
        {
            // A value made only of whitespace counts as missing, the same as null or empty.
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("All parameters are required.");

            await authService.CreateUserAsync(username, email, name, password, admin: true, roleNames: new string[] { "WebAdmin" });
            return Content("User created.");
        }
    }



    /// <summary>
    /// Bound to the login view. The Required attributes supply the messages shown for empty fields,
    /// and UIHint selects the Password editor template.
    /// </summary>
    public class LoginModel
    {
        [Required(ErrorMessage = "Uživatelské jméno musí být vyplněno")]
        [Display(Name = "Uživatelské jméno")]
        public string UserName { get; set; }

        [Required(ErrorMessage = "Heslo musí být vyplněno")]
        [UIHint("Password")]
        public string Password { get; set; }
    }
}
