/*
 * Calls the preview endpoint three ways. An anonymous client that does not follow redirects gets a
 * redirect to /auth/login. A logged-in client gets the Welcome view as HTML. An unknown view name
 * gives a 500 whose body names it.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Elvavex.Web.Tests
{
    /// <summary>
    /// GET /DevAdmin/Template/PreviewTemplate renders a site's template view for a logged-in user.
    /// </summary>
    [Collection("host")]
    public class TemplateTests
    {
        const string Preview = "/DevAdmin/Template/PreviewTemplate?siteName=base&templateName=";

        private readonly ExampleHost host;

        public TemplateTests(ExampleHost host)
        {
            this.host = host;
        }

        [Fact]
        public async Task PreviewTemplate_SendsAnonymousToLogin_RendersTheViewForAUser_AndAnUnknownOneFails()
        {
            // Auto redirect is off, so the redirect response and its Location are checked instead
            // of the login page it leads to.
            var anonymous = await host.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }).GetAsync(Preview + "Welcome");
            Assert.Equal(HttpStatusCode.Redirect, anonymous.StatusCode);
            Assert.StartsWith("/auth/login", anonymous.Headers.Location.AbsolutePath);

            var client = await host.LoginAsync("previewer");
            var response = await client.GetAsync(Preview + "Welcome");
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            Assert.Contains("<p>Welcome to the example site.</p>", await response.Content.ReadAsStringAsync());

            var unknown = await client.GetAsync(Preview + "NoSuchView");
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            // The body is HTML-decoded first, so the check also holds if the message text is
            // HTML-encoded.
            Assert.Contains("NoSuchView does not match any available view", WebUtility.HtmlDecode(await unknown.Content.ReadAsStringAsync()));
        }
    }
}
