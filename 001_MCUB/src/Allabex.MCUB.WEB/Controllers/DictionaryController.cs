/*
 * Serves JSON for paged grid lookups. The account-state grid is built by a model that pages
 * itself. Reports, documents and account states are fetched per server and database and paged here
 * in memory. Each paging action takes a one-based page and a page size rp, and returns the page,
 * the total match count and that page's rows. The document field action returns a two-dimensional
 * array instead and is the only one that allows GET requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

using Allabex.MCUB.Core;
using Allabex.MCUB.Models;




namespace Allabex.MCUB.Controllers
{
    public class DictionaryController : Controller
    {
        /// <summary>
        /// Returns the view with no model; its parameters are not read.
        /// </summary>
        public ActionResult AccStateDict(int id = 80, string filter = "", int page = 0)
        {
            return View();
        }
        public ActionResult AccStateDictData(int id, string qtype, string query, int rp = 15, int page = 0)
        {
            Allabex.MCUB.Models.AccState dict = new Allabex.MCUB.Models.AccState();
            dict.LinesPerPage = rp;
            dict.QType = qtype;
            dict.Query = query;
            dict.FillDictByMenuId(id);
            // The one-based page from the request is passed on as page - 1, after the page size
            // and query settings have been set on the model.
            List<Dictionary<string, object>> data = dict.DictOnPage(page - 1);
            return Json(new
            {
                page = page.ToString(),
                total = dict.Total.ToString(),
                rows = data
            });
        }
        public ActionResult GetAllowedReports(string server, string db, string qtype, string query, int rp = 15, int page = 0)
        {
            List<Dictionary<string, object>> data = Report.GetAllowedReports(server, db, qtype, query);
            // Skips (page - 1) * rp rows: with rp 15, page 3 returns rows 31 to 45. With the
            // default page 0 the skip count is negative, which LINQ treats as zero, so the first
            // 15 rows come back. Total is the count before paging.
            var Links = data.Skip((page - 1) * rp).Take(rp);
            return Json(new { page = page, total = data.Count, rows = Links });
        }
        public ActionResult GetAllowedDocuments(string server, string db, string qtype, string query, int rp = 15, int page = 0)
        {
            List<Dictionary<string, object>> data = Document.GetAllowedDocuments(server, db, qtype, query);
            var Links = data.Skip((page - 1) * rp).Take(rp);
            return Json(new { page = page, total = data.Count, rows = Links });
        }
        public ActionResult GetDocumentFields(string server, string db, string docCode)
        {
            string[,] data = Document.GetDocumentFields(server, db, docCode);
            return Json(data, JsonRequestBehavior.AllowGet);
        }
        public ActionResult GetAllowedAccStates(string server, string db, string qtype, string query, int rp = 15, int page = 0)
        {
            List<Dictionary<string, object>> data = Models.AccState.GetAllowedAccStates(server, db, qtype, query);
            var Links = data.Skip((page - 1) * rp).Take(rp);
            return Json(new { page = page, total = data.Count, rows = Links });
        }
    }
}
