/*
 * Answers the DevAdmin Status action with the fixed plain text "Ok".
 */
using Microsoft.AspNetCore.Mvc;

namespace Elvavex.DevAdmin.Controllers {
    public class MessageController : Controller {
        [Area("DevAdmin")]
        public IActionResult Status() {
            return Content("Ok");
        }
    }
}
