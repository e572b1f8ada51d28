using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Список документов одного вида постранично: поля - коды, отмеченные администратором в mcubDocFields,
    /// с названиями из neo_get_objects_list
    /// </summary>
    public class DocumentList
    {
        /// <summary>
        /// Число документов на странице
        /// </summary>
        public const int PageSize = 20;

        private DataTable rows;

        public string DocCode { get; private set; }
        public int ModuleElementId { get; private set; }
        /// <summary>
        /// Номер страницы, начиная с 1
        /// </summary>
        public int Page { get; set; }
        /// <summary>
        /// Коды выводимых полей
        /// </summary>
        public List<string> FieldCodes { get; private set; }
        /// <summary>
        /// Код поля => название столбца
        /// </summary>
        public Dictionary<string, string> FieldNames { get; private set; }
        /// <summary>
        /// Есть ли в списке признак ЭЦП (поле ds_date)
        /// </summary>
        public bool HasEDS { get; private set; }
        /// <summary>
        /// Есть ли в списке признак открытия (поле COPY_IMAGE)
        /// </summary>
        public bool HasOD { get; private set; }

        public int Total { get { return rows.Rows.Count; } }
        /// <summary>
        /// Always at least 1, even for an empty list. Example: 41 rows give (41 + 19) / 20 = 3
        /// pages.
        /// </summary>
        public int PageCount { get { return Math.Max(1, (Total + PageSize - 1) / PageSize); } }

        /// <summary>
        /// Документы текущей страницы
        /// </summary>
        public List<DocListItem> Items
        {
            get
            {
                // Page is not range-checked. A page past the end gives an empty list, and Page 0
                // or less makes Skip start at the first row.
                return rows.Rows.Cast<DataRow>()
                    .Skip((Page - 1) * PageSize).Take(PageSize)
                    .Select(dr => new DocListItem(FieldCodes, FieldNames, dr, HasEDS, HasOD))
                    .ToList();
            }
        }

        public DocumentList(string server, string database, string docCode, int moduleElementId)
        {
            DocCode = docCode;
            ModuleElementId = moduleElementId;
            Page = 1;
            string connString = SqlCommon.getConnString(server, database);
            // Single quotes are doubled so the code can sit inside the '...' literals below.
            string code = (docCode ?? "").Replace("'", "''");

            rows = SqlCommon.ExecuteDataTable(connString, string.Format("EXECUTE [dbo].[LIST] @cObjCode = '{0}'", code));
            HasEDS = rows.Columns.Contains("ds_date");
            HasOD = rows.Columns.Contains("COPY_IMAGE");

            FieldNames = new Dictionary<string, string>();
            DataTable fields = SqlCommon.ExecuteDataTable(connString, string.Format("exec neo_get_objects_list @cObj='{0}'", code));
            foreach (DataRow dr in fields.Select("node_type='DOCUMENT_FIELD'"))
                FieldNames[dr["code"].ToString()] = dr["name"].ToString();

            FieldCodes = new List<string>();
            // Reads from the default connection, not from connString. A field is kept only if it
            // is both a result column and a named document field, in the row order of
            // mcubDocFields.
            DataTable selected = SqlCommon.ExecuteDataTable(string.Format("select * from mcubDocFields where docCode='{0}'", code));
            foreach (DataRow dr in selected.Rows)
            {
                string field = dr["field"].ToString();
                if (rows.Columns.Contains(field) && FieldNames.ContainsKey(field))
                    FieldCodes.Add(field);
            }
        }
    }
}
