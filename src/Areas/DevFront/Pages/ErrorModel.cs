/*
 * Builds the error page for failed requests. OnGet reads the status code bound from the route or
 * query and marks the request's status-code feature as handled. It then fills Site, Exception,
 * Stack, Message and Description for the view to render. OnPost runs the same steps, so a request
 * re-executed as a post gets the same page.
 */
#nullable disable
using System;
using System.Net;
using Elvavex.Helpers;
using Elvavex.Persistency;
using Elvavex.Sites;
using Elvavex.Web.Error;
using Elvavex.Web.Helpers;
using Elvavex.Web.Models;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Elvavex.Web.Areas.DevFront.Pages {
    // A failed post is re-executed here as a post too, with no antiforgery token to check.
    [IgnoreAntiforgeryToken]
    public class ErrorModel : PageModel {
        [BindProperty(SupportsGet = true)]
        public int? Code { get; set; }

        private FrontRequestInfoService frontRequestInfoService;
        private IPersistableService<Models.Layout> layoutService;
        public ErrorModel(IPersistableService<Models.Layout> layoutService, FrontRequestInfoService frontRequestInfoService) {
            this.layoutService = layoutService;
            this.frontRequestInfoService = frontRequestInfoService;
        }

        public string Layout { get; set; }

        public Site Site { get; set; }

        public Exception Exception { get; set; }

        public string Stack { get; private set; }
        public string Message { get; private set; }
        public string Description { get; private set; }

        public void OnGet() {
            // No bound code means a server error, so the 5xx branch below runs and shows the
            // exception's message.
            Code ??= 500;
            if (HttpContext.Features.Get<IStatusCodePagesFeature>() is Elvavex.Web.Error.StatusCodePagesFeature statusCodeFeature) {
                statusCodeFeature.Handled = true;
            }

            // Falls back to a site named "base" when the request has none, so the view always has
            // a Site.
            Site = HttpContext.GetSite() ?? new Site("base");
            Exception = HttpContext.Features.Get<IExceptionHandlerFeature>()?.Error;
            // Gives an empty string when there is no exception; otherwise each line break becomes
            // a <br /> so the trace shows line by line as markup.
            Stack = WebUtility.HtmlDecode(Exception?.StackTrace ?? "").Replace(System.Environment.NewLine, "<br />");
            Message = "TATO STRÁNKA<br />NEBYLA NALEZENA";

            // Only codes 500 through 599 switch the message and show the exception text; a 404
            // keeps the default message, with Description null.
            if (Code >= 500 && Code < 600) {
                Message = "CHYBA STRÁNKY";
                Description = Exception?.Message;
            }
        }

        // A failed post is re-executed as a post, and shows the same page.
        public void OnPost() => OnGet();
    }
}
