/*
 * Serves the shared "Error" view for requests that reach this controller's default action.
 */
using System.Web.Mvc;

namespace Allabex.MCUB.Controllers
{
    public class ErrorController : BaseController
    {
        public ActionResult Index()
        {
            return View("Error");
        }
    }
}
