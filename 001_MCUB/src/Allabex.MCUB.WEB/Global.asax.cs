/*
 * At application start, this limits view lookup to Web Forms views and adds two global filters
 * that run around every controller action. It also maps URLs of the form controller/action/id,
 * where the defaults are Page and Index.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Allabex.MCUB.Core;

namespace Allabex.MCUB
{
    public class MvcApplication : HttpApplication
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
            filters.Add(new SkinChangeViewFilterAttribute());
        }

        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Page", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_Start()
        {
            // Clearing the list first removes the default engines. As a result, only .aspx, .ascx
            // and .master views are searched, and Razor .cshtml views are never found.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(new WebFormViewEngine());
            RegisterGlobalFilters(GlobalFilters.Filters);
            RegisterRoutes(RouteTable.Routes);
        }
    }
}
