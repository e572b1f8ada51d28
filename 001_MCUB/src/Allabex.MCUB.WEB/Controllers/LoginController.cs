/*
 * Handles sign-in. The GET action fills the user name from a cookie, adds a form error when called
 * with err=badsess, and clears the session. The POST action puts the credentials in the session
 * and tests a database connection with them. On success it stores the name and screen size in
 * cookies and redirects to the Page controller's Index. Validation errors are kept in ModelState,
 * so a failed POST shows the same view again with those messages.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using Allabex.MCUB;

namespace Allabex.MCUB.Controllers
{ 
    public class LoginController : BaseController
    {
        //
        // GET: /Login/
        [AcceptVerbs(HttpVerbs.Get)]
        public ActionResult Index(string err = null)
        {
            string name = "mcub_loginname";
            // A missing cookie gives an empty string, so the view never gets null for the user
            // name.
            ViewData["user"] = Request.Cookies[name] == null ? "" : Request.Cookies[name].Value;
            switch (err)
            {
                case "badsess":
                    ModelState.AddModelError("_FORM", "Произошел сброс сессии. Необходимо подключиться заново");
                    break;
            }
            // The cookie is read before the clear; server, database and credential entries left
            // from an earlier session are dropped each time the form is shown.
            Session.Clear();
            return View();
        }

        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult Index(string user, string password, string ScrWidth, string ScrHeight)
        {
            if (!ValidateLogOn(user, password))
            {
                ViewData["user"] = user;
                return View();
            }

            // All three cookies expire two months from now; the screen width and height are stored
            // as the client sent them, without checks.
            HttpCookie cookie = new HttpCookie("mcub_loginname", user);
            cookie.Expires = DateTime.Now.AddMonths(2);
            Response.SetCookie(cookie);
            HttpCookie widthCookie = new HttpCookie("mcub_scrwidth", ScrWidth);
            widthCookie.Expires = DateTime.Now.AddMonths(2);
            Response.SetCookie(widthCookie);
            HttpCookie heightCookie = new HttpCookie("mcub_scrheight", ScrHeight);
            heightCookie.Expires = DateTime.Now.AddMonths(2);
            Response.SetCookie(heightCookie);

            return RedirectToAction("Index", "Page");
        }

        private bool ValidateLogOn(string user, string password)
        {
            if (String.IsNullOrWhiteSpace(user))
                this.ModelState.AddModelError("user", "Имя пользователя не должно быть пустым");

            // These session entries are written before the connection test and stay set even when
            // validation fails.
            Session["server"] = ConfigurationManager.AppSettings["server"];
            Session["database"] = ConfigurationManager.AppSettings["database"];
            
            Session["name"] = user;
            Session["pass"] = password;
            Base.Vars.User = null;
            // Any exception while opening, whether from bad credentials or an unreachable server,
            // turns into the same wrong user name or password error.
            if (!SqlCommon.TestConnection())
                this.ModelState.AddModelError("_FORM", "Имя пользователя или пароль введены неверно.");

            // The user id lookup runs only when both the empty-name check and the connection test
            // passed.
            if (ModelState.IsValid)
            {
                // user_id(suser_sname()) returns the database user id of the login the connection
                // runs under, kept here as text.
                Base.Vars.User.UID = SqlCommon.GetScalar("select user_id(suser_sname())");
            }

            return this.ModelState.IsValid;
        }

    }
}
