/*
 * Base for the controllers: outside the login controller, any action whose session is missing or
 * has no server value is redirected to the login page.
 */
namespace Allabex.MCUB.Controllers
{
	using System.Web;
	using System.Web.Mvc;
	using Allabex.MCUB.Core;
	using Allabex.MCUB.Models;
	using System.Data.SqlClient;
	using System.Security.Principal;

	[HandleError]
	public class BaseController : Controller
	{
		public BaseController() { Base.Init(); }

		protected override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			// The login controller is exempt, so the redirect cannot loop back onto itself.
			if (!(this is LoginController))
			{
				if (base.Session == null || base.Session["server"] == null)
				{
					filterContext.Result = new RedirectResult(Base.Vars.BaseAppPath + "Login?err=badsess");
				}
			}
			base.OnActionExecuting(filterContext);
		}
	}
}
