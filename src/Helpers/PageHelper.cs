/*
 * HttpContext and page extensions that forward to PageService and HttpContextService, both
 * resolved from Environment at each call.
 */
using Elvavex.Sites;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Http;

namespace Elvavex.Web.Helpers
{
    public static class PageHelper
    {
        /// <summary>
        /// site and parameters are passed to PageService unchanged, including null.
        /// </summary>
        public static string GetPageUrl(this Models.Page page, Site? site = null, object? parameters = null)
            => Environment.GetService<PageService>().GetPageUrl(page, site, parameters);

        /// <summary>
        /// Runs the page setup as a background task that nobody awaits, and only logs its failures.
        /// The Obsolete attribute with error set to true stops any code from compiling against it.
        /// </summary>
        [Obsolete("Use SetPageAsync instead.", true)]
        public static void SetPage(this HttpContext context, string fullName, bool addNavigation = false, bool setCanonical = true)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await Environment.GetService<PageService>().SetPage(context, fullName, addNavigation, setCanonical);
                }
                catch (Exception ex)
                {
                    ex.LogException<PageService>();
                }
            });
        }

        /// <summary>
        /// Only exceptions thrown synchronously by SetPage are logged here and replaced by a
        /// completed task. A fault inside the returned task reaches whoever awaits it.
        /// </summary>
        public static Task SetPageAsync(this HttpContext context, string fullName, bool addNavigation = false, bool setCanonical = true)
        {
            try
            {
                return Environment.GetService<PageService>().SetPage(context, fullName, addNavigation, setCanonical);
            }
            catch (Exception ex)
            {
                ex.LogException<PageService>();
            }

            return Task.CompletedTask;
        }

        public static FrontRequestInfo? GetFrontInfo(this HttpContext context)
            => Environment.GetService<HttpContextService>().GetRequestInfo(context);
    }
}
