/*
 * Loads the documents for the configured panel type over a date range and turns them into control
 * panel indicator rows. GetDocumentList runs the list query once per instance and caches the rows
 * newest first; GetDocument, GetControlPanelTable and DataRead all read from that cache.
 * GetControlPanelTable pairs the newest document's values with a trend sign against the previous
 * document. DataRead groups per-date indicator cells for the week ending at the newest document.
 * DateBegin and DateEnd default to one month before, and to, the current user date; to change the
 * range they must be set before the first list fetch.
 */
using Allabex.MCUB.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace Allabex.MCUB.Models
{
    /*
     * Класс Indicators
     * Назначение: загрузка данных из интеграционной БД для постановки на зеленую панель
     */
    public class Indicators
    {
        /// <summary>
        /// Получить список доступных документов
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DataRow> GetDocumentList()
        {
            // Once the list is cached, later changes to DateBegin or DateEnd do not fetch it
            // again.
            if (documentlist != null) return documentlist;

            // The range and the main account are stored as values under a fresh id, the list
            // procedure reads them through that id, and they are deleted afterwards. The object
            // code depends on the panel type.
            string listquery = string.Format(@"
				declare @VariantRID uniqueidentifier
				set @VariantRID = newid()
				exec dbo.SYS_VALUES_INSERT
				@RID=@VariantRID,@Code='@dDateBegin',@datetime='{1}'
				exec dbo.SYS_VALUES_INSERT
				@RID=@VariantRID,@Code='@dDateEnd',@datetime='{2}'
				exec dbo.SYS_VALUES_INSERT
				@RID=@VariantRID,@Code='@cBaccount',@varchar='{3}'

				EXECUTE [dbo].[LIST] @cObjCode = '{0}', @VariantRID = @VariantRID

				EXECUTE [dbo].[SYS_VALUES_DELETE] @RID = @VariantRID, @Codes = '@dDateBegin,@dDateEnd,@cBaccount'
			", 
Base.Vars.ControlPanelType == 0 ? "DOCUMENTS_0512884" : "DOCUMENTS_0531775",
DateBegin.ToString("yyyyMMdd"),
DateEnd.ToString("yyyyMMdd"),
(Base.Vars.MainAcc ?? "").Replace("'", "''"));
            
            DataSet ds = SqlCommon.ExecuteDataSet(listquery);
            // OrderByDescending is deferred, so the table is sorted again on each enumeration,
            // including each Count, First and ElementAt call below.
            documentlist = ds.Tables[0].AsEnumerable().OrderByDescending(x => x["date"]);

            return documentlist;
        }

        // список доступных документов, сортированный по дате
        IEnumerable<DataRow> documentlist = null;

        /// <summary>
        /// Получить документ из списка
        /// </summary>
        /// <param name="Link">Линк</param>
        /// <returns></returns>
        public DataRow GetDocument(int Link)
        {
            // Получаю общий список документов
            IEnumerable<DataRow> documents = GetDocumentList();
            // A linear scan by link; a missing link is logged and null is returned.
            DataRow dr = documents.Where(x => (int)x["link"] == Link).FirstOrDefault();
            if (dr == null)
            {
                Logger.Error(String.Format("При получение документа {0} произошла ошибка.", Link));
                return null;
            }
            return dr;
        }

        /// <summary>
        /// Получить таблицу
        /// </summary>
        /// <returns></returns>
        public DataTable GetControlPanelTable()
        {
            // Список документов
            IEnumerable<DataRow> documents = GetDocumentList();
            if (documents == null || documents.Count() == 0)
            {
                Logger.Error("Не удалось получить документы для расчета. Проверьте правильность настройки типа контрольной панели");
                return null;
            }

            // The list is newest first, so the first document is the current one and the second is
            // the previous one. With only one document both are the same and every Sign is 0.
            DataRow CurrentDocument = documents.First();
            DataRow LastDocument;
            if (documents.Count() > 1)
                LastDocument = documents.ElementAt(1);
            else
                LastDocument = CurrentDocument;

            System.Data.DataTable dt = new DataTable();

            dt.Columns.Add("date");
            dt.Columns.Add("Code");
            dt.Columns.Add("Name");
            dt.Columns.Add("Part");
            dt.Columns.Add("Row");
            dt.Columns.Add("ShortName");
            dt.Columns.Add("Itemization", typeof(bool));
            dt.Columns.Add("Value");
            dt.Columns.Add("Sign", typeof(int));
            dt.Columns.Add("baccount");
            dt.Columns.Add("bcorr");

            // Only definition rows whose CP equals the configured panel type produce output rows.
            foreach (DataRow row in ControlPanelRowsManager.GetTable().Rows)
            {
                if (Convert.ToInt32(row["CP"]) == Base.Vars.ControlPanelType)
                {
                    DataRow new_row = dt.NewRow();
                    new_row["date"] = CurrentDocument["date"];
                    new_row["Code"] = (string)row["Code"];
                    new_row["Name"] = (string)row["Name"];
                    new_row["Part"] = (string)row["Part"];
                    new_row["Row"] = (string)row["Row"];
                    // An empty ShortName falls back to Name.
                    new_row["ShortName"] = string.IsNullOrEmpty((string)row["ShortName"]) ? (string)row["Name"] : (string)row["ShortName"];
                    new_row["Itemization"] = (string)row["Itemization"] == "1";
                    new_row["Value"] = CurrentDocument[(string)new_row["Code"]];
                    // Sign is 1, 0 or -1 according to the change from the previous document: a
                    // value of 120 now against 100 before gives 1.
                    new_row["Sign"] = Math.Sign(Convert.ToDecimal(CurrentDocument[(string)new_row["Code"]]) - Convert.ToDecimal(LastDocument[(string)new_row["Code"]]));
                    new_row["baccount"] = CurrentDocument["baccount"];
                    new_row["bcorr"] = CurrentDocument["bcorr"];
                    dt.Rows.Add(new_row);
                }
            }

            // The table is also stored in Base.RequestTrash under the key GetControlPanelTable.
            Base.RequestTrash["GetControlPanelTable"] = dt;
            return dt;
        }

        /// <summary>
        /// Получить значения
        /// </summary>
        /// <returns></returns>
        public bool DataRead()
        {
            if (Data == null) 
                Data = new List<KeyValuePair<DateTime, List<KeyValuePair<string, Dictionary<string, object>>>>>();

            // Data is reused and emptied on each call, so earlier results are discarded even if
            // the call then returns false.
            Data.Clear();

            DateOfData = Base.Time.Current;
            DataCreated = DateTime.Now;

            // Список документов
            IEnumerable<DataRow> documents = GetDocumentList();
            if (documents == null || documents.Count() == 0)
            {
                Logger.Error("Не удалось получить документы для расчета. Проверьте правильность настройки типа контрольной панели");
                return false;
            }

            DateTime CurrentDate = Convert.ToDateTime(documents.First()["date"]);
            // The window covers the seven days before the newest document's date.
            DateTime EndDate = CurrentDate.AddDays(-7);
            
            Date = CurrentDate;

            foreach (DataRow dr in documents)
            {
                DateTime DocumentDate = Convert.ToDateTime(dr["date"]);
                // The loop stops at the first document older than the window, which relies on the
                // newest-first order. With documents on days 10, 5, 3 and 2, the window starts at
                // day 3, so days 10, 5 and 3 are kept.
                if (DocumentDate < EndDate) break;
                var row = new List<KeyValuePair<string, Dictionary<string, object>>>();
                // The same document is looked up again by link in the cached list.
                DataRow CurrentDocument = GetDocument((int)dr["link"]);
                string[] CpRowFields = { "Code", "Name", "Part", "Row", "Itemization" };
                foreach (DataRow CpRow in ControlPanelRowsManager.GetTable().Rows)
                {
                    if (Convert.ToInt32(CpRow["CP"]) == Base.Vars.ControlPanelType) 
                    {
                        Dictionary<string, object> cell = new Dictionary<string, object>();
                        foreach (var field in CpRowFields)
                        {
                            cell.Add(field, CpRow[field]);
                        }
                        cell.Add("ShortName", String.IsNullOrEmpty((string)CpRow["ShortName"]) ? CpRow["Name"] : CpRow["ShortName"]);
                        // Value is the document's column named by the indicator code, and each
                        // cell also carries the document's baccount and bcorr.
                        cell.Add("Value", CurrentDocument[(string)CpRow["Code"]]);
                        cell.Add("baccount", CurrentDocument["baccount"]);
                        cell.Add("bcorr", CurrentDocument["bcorr"]);
                        row.Add(new KeyValuePair<string, Dictionary<string, object>>((string)CpRow["Code"], cell));
                    }
                }
                Data.Add(new KeyValuePair < DateTime, List<KeyValuePair<string, Dictionary<string, object>>>>(DocumentDate, row));
            }
            return true;
        }

        DateTime? _dateBegin = null;
        public DateTime DateBegin
        {
            get
            {
                // Set once, on first read, to one month before the current user date;
                // Base.Time.Current rereads the stored setting.
                if (!_dateBegin.HasValue) _dateBegin = Base.Time.Current.AddMonths(-1);
                return _dateBegin.Value;
            }
            set { _dateBegin = value; }
        }

        DateTime? _dateEnd = null;
        public DateTime DateEnd
        {
            get
            {
                // Set once, on first read, to the current user date.
                if (!_dateEnd.HasValue) _dateEnd = Base.Time.Current;
                return _dateEnd.Value;
            }
            set { _dateEnd = value; }
        }

        public Indicators()
        {
        }


        public string Server { get; set; }

        public string Database { get; set; }
        
        public string Title { get; set; }
        public string Code { get; set; }
        
        //Дата
        public DateTime _date;
        /// <summary>
        /// DataRead sets this to the newest document's date.
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }        
        
        //Значения
        public List<KeyValuePair<DateTime, List<KeyValuePair<string, Dictionary<string, object>>>>> Data { get; private set; }

        //Данные, указывающие, когда получено Data и когда были получены данные.
        private DateTime DateOfData { get; set; }

        //Данные, указывающие, когда все показатели были созданы
        private DateTime DataCreated { get; set; }


    }
}
