using System.Configuration;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Allabex.MCUB.Core;

namespace Allabex.MCUB.Core
{
    //Для удобства вынес в отдельный класс, для того
    //чтобы не засорять контроллер
    public class SkinChangeViewFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // Only ViewResult is reskinned. Other results return early without calling the base
            // method.
            if (!(filterContext.Result is ViewResult))
                return;

            string actionName = (string)filterContext.RouteData.Values["action"];

            //если не установлено конкретное имя представления, в качестве его имени
            //используем имя действия
            string viewName = ((ViewResult)filterContext.Result).ViewName;
            if (string.IsNullOrEmpty(viewName))
            {
                viewName = actionName;
            }
            System.Console.Error.Write( "SkinChangeViewFilterAttribute - View: " + viewName);
            switch (viewName)
            {
                // Module views keep their own layout and are never reskinned.
                case "Module":
                case "ModuleElement":

                    break;
                default:
                    //узнаём, какой скин мы должны использовать
                    //(можно расположить это выражение в конструкторе
                    //атрибута или во всех действиях контроллера)
                    string skin = ConfigurationManager.AppSettings["skin"];
                    if (string.IsNullOrEmpty(skin))
                    {
                        skin = "Site";
                    }
                    // "Site" is the default skin, so the action's result stays unchanged.
                    if (!skin.Equals("Site"))
                    {
                        // Rebuilds the result with the skin as master page. ViewData and TempData
                        // are carried over so the model and temp values survive, and the view name
                        // is set explicitly.
                        var result = new ViewResult
                      {
                          ViewName = viewName,
                          MasterName = skin,
                          ViewData = ((ViewResult)filterContext.Result).ViewData,
                          TempData = ((ViewResult)filterContext.Result).TempData
                      };

                        filterContext.Result = result;
                        // Discards any output already buffered before the replacement renders.
                        filterContext.HttpContext.Response.Clear();
                    }
                    break;
            }

            base.OnActionExecuted(filterContext);
        } //OnActionExecuted
    } //SkinChangeViewFilterAttribute
}
