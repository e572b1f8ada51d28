/*
 * Document actions for a menu element of the document-list type: printing through the report
 * generator into a frame view, showing a page of the document list, and redirecting to a stored
 * primary copy of a document. Each action first resolves the element or source by id and throws
 * when it is missing. The session check comes from the base controller.
 */
namespace Allabex.MCUB.Controllers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Web;
	using System.Web.Mvc;
	using Allabex.MCUB.Core;
	using Allabex.MCUB.Models;

	public class DocumentController : BaseController
	{
		public ActionResult Index()
		{
			return RedirectToAction("Index", "Page");
		}

		public ActionResult PrintDoc(int id, string link)
		{
			ModuleElement moduleElement = ModuleElement.ById(id);
			if (moduleElement == null) throw new HttpException("Меню с таким ID не найдено");
			if (moduleElement.Type != ModuleElementsTypes.DocumentList) throw new HttpException("Этот элемент не является списком документов!");
			
			string url = ReportGenerate.Generate(link, moduleElement.Server, moduleElement.Database, false, id,null,moduleElement.Value);
			// The generator signals failure by returning a message that starts with an asterisk;
			// that message, without the asterisk, becomes the exception text.
			if (!url.StartsWith("*"))
			{
				ViewData["url"] = url;
				ViewData["title"] = moduleElement.MenuItem.Title;
				return View("Frame");
			}
			else throw new HttpException(url.Substring(1));
		}

		public ActionResult List(int moduleElementId, int page = 1)
		{

			ModuleElement moduleElement = ModuleElement.ById(moduleElementId);
			if (moduleElement == null) throw new HttpException("Меню с таким ID не найдено");
			if (moduleElement.Type != ModuleElementsTypes.DocumentList)
			{
				throw new ArgumentException("Параметр задан неверно", "moduleElement");
			}

			DocumentList docList = new DocumentList(moduleElement.Server,moduleElement.Database,moduleElement.Value, moduleElement.Id);
			docList.Page = page;
			ViewData["ModuleElement"] = moduleElement;
			return View("List", docList);
		}

		public ActionResult Source(int moduleElementId, int docId, int id)
		{
			DocSources sources = new DocSources(moduleElementId);
			List<DocSourceItem> list = sources.GetList(docId);
			DocSourceItem dsi = list.Where(x => x.Id == id).FirstOrDefault();
			if (dsi == null)
			{
				throw new ArgumentException("Первичная копия документа не найдена", "dsi");
			}
			List<Allabex.MCUB.Core.UploadFileInfo> files = UploadServiceWrapper.DownLoadingFiles(dsi.Path);
			// Only the first downloaded file is used, so an empty list throws here.
			return Redirect(Base.Vars.BaseHost + files[0].Url);
		}
	}
}
