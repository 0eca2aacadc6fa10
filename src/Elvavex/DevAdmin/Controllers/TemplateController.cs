/*
 * Lets a signed-in DevAdmin user preview a template: the action hands all four query values to
 * TemplateService and returns its result as UTF-8 HTML.
 */
using Elvavex.Sites;
using Elvavex.Web.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;

namespace Elvavex.DevAdmin.Controllers {
    [Authorize]
    [Area("DevAdmin")]
    public class TemplateController : Controller {

        private TemplateService templateService;

        public TemplateController(TemplateService templateService) {
            this.templateService = templateService;
        }

        /// <summary>
        /// Whatever RenderTemplate returns is sent unchanged as the page body.
        /// </summary>
        public async Task<IActionResult> PreviewTemplate(string siteName, string templateName, string modelTypeName, string modelParams) {
            return Content(await templateService.RenderTemplate(siteName, templateName, modelTypeName, modelParams), MediaTypeNames.Text.Html, Encoding.UTF8);
        }
    }
}
