/*
 * Serves the site's page views. Index finds the main menu item and hands off to Menu. Menu checks
 * whether the item's first template element is a local file; if so, PublishFile copies that file
 * into the common ReportFromMap folder and the action redirects to its virtual path, and otherwise
 * the Menu view is rendered. PublishFile with color -1 copies the given path directly, while any
 * other color builds a dated folder path from a database setting and falls back to older folders.
 * The remaining actions fill ViewData or build a model and pass it to a view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using Allabex.MCUB.Core;
using Allabex.MCUB.Models;
using System.IO;

namespace Allabex.MCUB.Controllers {
    public class PageController : BaseController {
        //
        // GET: /Page/

        public ActionResult Index() {
            Menu menu = new Menu();
            MenuItem menuitem = menu.GetMenuMainItem();
            if (menuitem == null) {
                // Without a main menu item the start page cannot be built, so Index fails here
                // instead of passing a missing id to Menu.
                throw new ArgumentException("Главный элемент меню не задан");
            }
            return Menu(menuitem.Id);
        }

        public ActionResult Menu(int id) {
            Menu menu = new Menu();
            MenuItem menuitem = menu.GetMenuById(id);

            ViewData["menuitem"] = menuitem;
            ViewData["MenuId"] = id;

            //пробуем получить и вывести документ из ADE
            string basepathADE = CheckGetLocalFile(menuitem);
            // An empty string means the item has no local-file element (or its template could not
            // be read), so the normal menu view is rendered instead of a redirect.
            if (!String.IsNullOrEmpty(basepathADE)) {
                // Color -1 selects the plain-copy branch, which rethrows copy errors, so a missing
                // file surfaces as an exception rather than an empty redirect.
                string path = PublishFile(basepathADE, -1);
                return Redirect(path);
            }

            // The view gets both the requested item and the main item's containers, so the main
            // menu item must exist for every menu page.
            ViewData["MainMenuContainers"] = menu.GetMenuMainItem().Template.Containers;
            return View("Menu");
        }

        public ActionResult Module(int id, int moduleId) {
            Menu menu = new Menu();
            MenuItem menuitem = menu.GetMenuById(id);

            // The type is fully qualified because inside this class the simple name Module refers
            // to the Module action method.
            Module module = Allabex.MCUB.Models.Module.ById(moduleId);

            ViewData["menuitem"] = menuitem;
            ViewData["module"] = module;
            ViewData["MainMenuContainers"] = menu.GetMenuMainItem().Template.Containers;

            return View("Module");
        }

        //проверка наличия файла из ADE        
        private string CheckGetLocalFile(MenuItem menuitem) {
            string result = "";
            try {
                // Only the first element of the first module of the first container is checked; an
                // empty list or null anywhere along that chain throws, and the empty catch turns
                // it into "".
                if (menuitem.Template.Containers[0].Modules[0].Elements[0].Type == ModuleElementsTypes.LocalFile) {
                    result = menuitem.Template.Containers[0].Modules[0].Elements[0].Value;
                }

            } catch {
            }
            return result;
        }

        public ActionResult BlockIndicatorsControl() {
            Indicators indicators = new Indicators();
            // The indicators must be read before they are placed in view data, since the view only
            // receives the object.
            indicators.DataRead();
            ViewData["indicators"] = indicators;
            return View("BlockIndicatorsControl");
        }

        /// <summary>
        /// копируем основной файл в папку ReportFromMap и отдаем путь к нему для просмотра
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private string PublishFile(string basePath, int color) {
            string result = "";
            FileInfo fi = new FileInfo(basePath);

            if (color == -1) {
                // для обычных файлов
                try {
                    if (fi.Exists) {
                        // The copy overwrites any file with the same name, so two sources sharing
                        // a file name replace each other in ReportFromMap.
                        fi.CopyTo(PathProvider.MapCommonPhisical("ReportFromMap") + "/" + fi.Name, true);
                        result = PathProvider.MapCommonVirtual("ReportFromMap") + "/" + fi.Name;
                    } else {
                        Logger.Error(String.Format("Файл {0} отсутствует.", basePath));
                        // This exception is caught by the handler below, so a missing file is
                        // logged twice before it is rethrown.
                        throw new Exception(String.Format("Файл {0} отсутствует.", basePath));
                    }
                } catch (Exception ex) {
                    result = "";
                    Logger.Error(String.Format("Ошибка копирования файла. Исходный путь:{0}. Результирующая папка:{1}", fi.FullName, PathProvider.MapCommonPhisical("ReportFromMap") + "/" + fi.Name), ex);
                    throw ex;
                }
                return result;
            }


            // для файлов из ADE
            string prefix = SqlCommon.GetScalar("select dbo.get_val('NASTR_ADE_POSTPROCESS','CHAR_VALUE',0)");
            // The setting must contain ade_save_prort( and a quoted directory; otherwise the
            // method returns "" without touching the file system.
            if (prefix == null || prefix.IndexOf("ade_save_prort(") < 0) {
                if (prefix == null) prefix = "null";
                Logger.Debug("Получение пути.Некорректное значение настройки.Настройка=" + prefix);
                return result;
            }

            Logger.Debug("Получение пути.Настройка=" + prefix);

            // Example: for ade_save_prort('D:\rep\') pos1 is just after the first quote and pos2
            // is at the last one, giving D:\rep\ and then D:\rep after trimming backslashes; with
            // no quote, pos1 is 0 and pos2 is -1, so the check below fails.
            int pos1 = prefix.IndexOf("'") + 1;
            int pos2 = prefix.LastIndexOf("'");

            if (pos2 <= pos1) {
                Logger.Debug("Получение пути.Некорректное значение настройки.Позиция1 = " + pos1 + ".Позиция2 = " + pos2);
                return result;
            }

            string dir = prefix.Substring(pos1, pos2 - pos1).Trim('\\');
            Logger.Debug("Получение пути.Путь начальный=" + dir);

            DateTime dt = Base.Time.Current.Date;
            // The date is turned into a string, converted by CustomDateTime and parsed back to a
            // DateTime before one day is subtracted.
            DateTime dt2 = Convert.ToDateTime(CustomDateTime.ConvertToDMYP(dt.ToShortDateString(), CustomDateTime.DF.YMD));

            // в папках дата бывает прошлой, т.к. они создаются по времени, а не по дате расчета

            dt = dt2.AddDays(-1);

            // Example: with color 2 the path becomes the setting directory, then /2/, then the
            // previous day's folder in YMD form.
            dir = dir + "/" + color + "/" + CustomDateTime.ConvertToYMD(dt) + "/";
            Logger.Debug("Получение пути.Путь полный=" + dir);

            result = dir + basePath;
            Logger.Debug("Получение пути.Путь к файлу=" + result);
            fi = new FileInfo(result);
            if (!fi.Exists) {
                // если в папке нет актуального файла, то идем по папкам текущего расчета и выискиваем нужный
                Logger.Debug("Получение пути.Файл по пути: " + result + "отсутствует.Ищем в предыдущих папках");
                DirectoryInfo[] di = null;

                DirectoryInfo d = new DirectoryInfo(prefix.Substring(pos1, pos2 - pos1).Trim('\\') + "/" + color);
                if (!d.Exists) return "";
                di = d.GetDirectories();

                string lastDir = "";
                foreach (DirectoryInfo dio in di) {
                    fi = new FileInfo(dio.FullName + "/" + basePath);
                    // The loop keeps the greatest folder name that holds the file and is not later
                    // than the target date, using string comparison, which matches date order only
                    // if folder names sort that way.
                    if (fi.Exists
                        && String.Compare(dio.Name, lastDir) > 0
                        && String.Compare(dio.Name, CustomDateTime.ConvertToYMD(dt)) <= 0
                        ) lastDir = dio.Name;
                }

                if (lastDir != "") {
                    dir = prefix.Substring(pos1, pos2 - pos1).Trim('\\') + "/" + color + "/" + lastDir + "/";
                    result = dir + basePath;
                    fi = new FileInfo(result);
                } else {
                    return "";
                }
            }

            try {
                // basePath is used as the target name, so any subfolders in it must also exist
                // under ReportFromMap; copy errors here are logged and yield "" instead of being
                // thrown.
                fi.CopyTo(PathProvider.MapCommonPhisical("ReportFromMap") + "/" + basePath, true);
                result = PathProvider.MapCommonVirtual("ReportFromMap") + "/" + basePath;
            } catch (Exception ex) {
                result = "";
                Logger.Error(String.Format("Ошибка копирования отчета ADE. Исходный путь:{0}. Результирующая папка:{1}", fi.FullName, PathProvider.MapPhisical("ReportFromMap") + "/" + basePath), ex);
            }
            return result;
        }

        public ActionResult SumItemization(string id) {
            IndicatorItemization itemization = new IndicatorItemization(id);
            return View(itemization);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="id"> Код строки в таблице myfin_indicators_val </param>
        /// <returns></returns>
        public ActionResult DiagramCP(string id) {
            DiagramCP diagram = new DiagramCP();
            // The diagram is always loaded as a seven-day bar chart ending at the current time.
            diagram.Load(id, Base.Time.Current, DiagramCPPeriods.D7, DiagramCPTypes.Bar);
            return View(diagram);
        }
    }
}
