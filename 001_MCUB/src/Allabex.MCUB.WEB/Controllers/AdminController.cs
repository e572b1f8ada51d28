/*
 * Serves the admin area. Index renders the same Menu view, and every action builds a fresh empty
 * model (a Menu or a Document) and passes it to its view without reading any request input.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Allabex.MCUB;
using Allabex.MCUB.Models;

namespace Allabex.MCUB.Controllers
{
    public class AdminController : BaseController
    {
        public ActionResult Index()
        {
            return Menu();
        }

        public ActionResult Menu()
        {
            Models.Menu Menu = new Models.Menu();
            return View("Menu", Menu);
        }

        public ActionResult Parameters()
        {
            Models.Menu Menu = new Models.Menu();
            return View(Menu);
        }

        public ActionResult DocumentListProperties()
        {
            Models.Document doc = new Models.Document();
            return View(doc);
        }
    }
}
