/*
 * Drives the account endpoints through the shared example host. host.LoginAsync gives clients
 * already logged in with a role. Fresh clients are created with redirects turned off, so the tests
 * can read the Location headers. The tests check the auth info page before and after logout. They
 * check that creating an admin needs the system admin, a POST and every field. They also check the
 * answers of the system refresh, info and tasks endpoints.
 */
using System.Net;
using Elvavex.Authentication;
using Elvavex.Web.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// Auth info, logout, create admin and the system endpoints through the example host.
    /// </summary>
    [Collection("host")]
    public class AccountTests
    {
        /// <summary>
        /// The collection fixture shared by every test in the host collection.
        /// </summary>
        private readonly ExampleHost host;

        public AccountTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task Info_ShowsTheLoggedUserUntilLogout()
        {
            var client = await host.LoginAsync("info.user", AccountDbContextVersions.AdminRole);
            var info = await client.GetStringAsync("/auth/info");
            Assert.Contains("Auth.IsLogged: True", info);
            Assert.Contains("Auth.IsAdmin: True", info);
            Assert.Contains("Auth.Username: info.user", info);

            var logout = await client.GetAsync("/logout");
            // The Location header is read directly, so the logged-in client does not follow
            // redirects.
            Assert.Equal("/", logout.Headers.Location.ToString());
            Assert.Contains("Auth.IsLogged: False", await client.GetStringAsync("/auth/info"));
        }

        /// <summary>
        /// Posts the login form as url-encoded username and password. As the assertions below show,
        /// the answer redirects to "/" on success and to "/?loginError=1" on failure.
        /// </summary>
        private static Task<HttpResponseMessage> postLogin(HttpClient client, string userName, string password)
            => client.PostAsync("/post-login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = userName, ["password"] = password }));

        private static Task<HttpResponseMessage> postCreateAdmin(HttpClient client, Dictionary<string, string> fields)
            => client.PostAsync("/auth/createadmin", new FormUrlEncodedContent(fields));

        [Fact]
        public async Task CreateAdmin_NeedsSystemAdminAndAllParameters()
        {
            var web = await host.LoginAsync("web.admin", AccountDbContextVersions.AdminRole);
            // An ordinary admin is not the system admin, so the request is refused; any non-OK
            // status passes.
            var denied = await postCreateAdmin(web, new() { ["username"] = "x", ["email"] = "x@example.test", ["name"] = "X", ["password"] = "Secret123" });
            Assert.NotEqual(HttpStatusCode.OK, denied.StatusCode);

            // The example's first admin, made at start from its settings.
            var admin = host.Services.GetRequiredService<IConfiguration>().GetSection("Example:Admin");
            var sys = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // Both a wrong password and an empty one give the loginError redirect before the right
            // password logs in.
            Assert.Equal("/?loginError=1", (await postLogin(sys, admin["UserName"], "Wrong123")).Headers.Location.ToString());
            Assert.Equal("/?loginError=1", (await postLogin(sys, admin["UserName"], "")).Headers.Location.ToString());
            Assert.Equal("/", (await postLogin(sys, admin["UserName"], admin["Password"])).Headers.Location.ToString());

            // A link (GET) creates no admin: the fields, the password among them, are posted.
            var linked = await sys.GetAsync("/auth/createadmin?username=linked&email=linked@example.test&name=L&password=Secret123");
            // A GET that carries the same fields must not succeed.
            Assert.NotEqual(HttpStatusCode.OK, linked.StatusCode);
            var created = await postCreateAdmin(sys, new() { ["username"] = "new.admin", ["email"] = "new@example.test", ["name"] = "New", ["password"] = "Secret123" });
            // Success is reported as plain text in the body.
            Assert.Equal("User created.", await created.Content.ReadAsStringAsync());
            var missing = await postCreateAdmin(sys, new() { ["username"] = "only" });
            // A request with missing fields fails with a server error whose body carries the
            // message.
            Assert.Equal(HttpStatusCode.InternalServerError, missing.StatusCode);
            Assert.Contains("All parameters are required.", await missing.Content.ReadAsStringAsync());

            // A separate client shows that the new account can log in and holds the admin role.
            var fresh = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            Assert.Equal("/", (await postLogin(fresh, "new.admin", "Secret123")).Headers.Location.ToString());
            Assert.Contains("Auth.IsAdmin: True", await fresh.GetStringAsync("/auth/info"));
        }

        [Fact]
        public async Task SystemEndpoints_AnswerRefreshInfoAndTasks()
        {
            var client = host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // The refresh endpoint answers an anonymous client.
            Assert.Equal("Ok.", await client.GetStringAsync("/system-refresh"));
            // The system info is for the system admin alone.
            Assert.NotEqual(HttpStatusCode.OK, (await client.GetAsync("/system-info")).StatusCode);
            var sys = await host.LoginAsync("info.system.admin", AccountDbContextVersions.SytemAdminRole);
            // The exact environment line is asserted as this host reports it.
            Assert.Contains("Environment: Development (Production)", await sys.GetStringAsync("/system-info"));
            // The tasks endpoint is called with the anonymous client, not the system admin's
            // client.
            Assert.Equal("Task scheduler started.", await client.GetStringAsync("/system-tasks"));
        }
    }
}
