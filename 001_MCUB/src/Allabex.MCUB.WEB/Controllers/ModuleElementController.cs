/*
 * Renders the blocks that a module element can show. Most actions load the element by id through
 * ModuleElement.ById and hand it, or data built from its Server, Database and Value, to a view.
 * The control panel actions also read the indicator set into ViewData. Report asks ReportGenerate
 * for a URL, and RefreshReport calls Report with refresh set to true.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Allabex.MCUB;
using Allabex.MCUB.Core;

namespace Allabex.MCUB.Controllers
{
    public class ModuleElementController : BaseController
    {
        /// <summary>
        /// The element is the view model, and the indicators loaded by DataRead travel separately
        /// in ViewData.
        /// </summary>
        public ActionResult ControlPanelDiagram(int id)
        {
            Models.ModuleElement moduleElement = Models.ModuleElement.ById(id);
            Models.Indicators indicators = new Models.Indicators();
            indicators.DataRead();
            ViewData["indicators"] = indicators;
            return View(moduleElement);
        }

        public ActionResult ControlPanelData(int id)
        {
            Models.Indicators indicators = new Models.Indicators();
            indicators.DataRead();
            ViewData["indicators"] = indicators;

            return View("BlockIndicatorsControl");
        }

        public ActionResult Report(int id, bool refresh = false)
        {
            Models.ModuleElement moduleElement = Models.ModuleElement.ById(id);
            string repnum = moduleElement.Value;
            string server = moduleElement.Server;
            string database = moduleElement.Database;
            string title = "";
            // A result beginning with '*' is an error message: the text after the star becomes the
            // HttpException message. Any other result is a URL. A refresh redirects straight to
            // it, and a normal call embeds it in the FrameInBlock view with an empty title.
            string url = ReportGenerate.Generate(repnum, server, database, refresh, id, "0", "");
            if (!url.StartsWith("*"))
                if (refresh)
                    return Redirect(url);
                else
                {
                    ViewData["url"] = url;
                    ViewData["title"] = title;
                    return View("FrameInBlock");
                }
            else
                throw new HttpException(url.Substring(1));
        }

        public ActionResult RefreshReport(int id)
        {
            return this.Report(id, true);
        }

        public ActionResult DocumentList(int id)
        {
            Models.ModuleElement moduleElem = Models.ModuleElement.ById(id);
            ViewData["ModuleElement"] = moduleElem;
            // Only DocumentList elements are accepted; any other type throws ArgumentException
            // before a list is built.
            if (moduleElem.Type != Models.ModuleElementsTypes.DocumentList)
            {
                throw new ArgumentException("Параметр задан неверно", "moduleElement");
            }
            Models.DocumentList docList = new Models.DocumentList(moduleElem.Server, moduleElem.Database, moduleElem.Value, moduleElem.Id);
            // The list always opens on its first page.
            docList.Page = 1;
            return View("DocList", docList);
        }

        public ActionResult AccState(int id)
        {
            // Получаем элемент модуля
            Models.ModuleElement moduleElement = Models.ModuleElement.ById(id);
            // Дата для состояния
            ViewData["Date"] = Base.Time.Current;
            ViewData["ModuleElementId"] = id;

            return View("AccState");
        }
        public ActionResult DWHDiagram(int id)
        {
            // Получаем элемент модуля
            Models.ModuleElement moduleElement = Models.ModuleElement.ById(id);
            Models.DWH dwh = new Models.DWH();
            ViewData["ModuleElement"] = moduleElement;
            // GetDiagram builds the diagram from the loaded element; the view is chosen by the
            // action name, DWHDiagram.
            ViewData["Diagram"] = dwh.GetDiagram(moduleElement);
            return View();
        }
    }
}
