/*
 * Loads agreement-document data through SQL Server stored procedures and turns it into grid rows
 * or HTML tables. FillDictByMenuId must run before DictOnPage, because it fills the drows field
 * that DictOnPage filters and pages; both write Total, and the later call replaces it with the
 * filtered count. GetData and FillDictByMenuId turn a module element into a numeric variant code
 * through GetVarLink. GetDataByVarLink and GetData2011 build HTML the same way: pick the data and
 * column-description tables, write a header, one row per data row and a final row of sums. The two
 * static methods return lists without touching instance state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Создание и вывод расчетов согласования смет
    /// </summary>
    public class AccState
    {
        /// <summary>
        /// Rows from the last FillDictByMenuId call; null until then, so DictOnPage cannot run
        /// before it.
        /// </summary>
        IEnumerable<DataRow> drows;

        /// <summary>
        /// Looks up the module element and parses its Value as the integer variant code passed to
        /// the procedures; a Value such as "12a" throws ArgumentException naming the element.
        /// </summary>
        private int GetVarLink( int moduleElementId )
        {
            ModuleElement element = ModuleElement.ById(moduleElementId);
            int varLink = 0;
            if( !int.TryParse(element.Value, out varLink) )
            {
                throw new ArgumentException("Некорректный вариант для модуля "+element.ToString());
            }

            return varLink;
        }

        /// <summary>
        /// Заполняет словарь согласующих документов для модуля
        /// </summary>
        /// <param name="moduleElementId">Идентификатор элемента модуля</param>
        public void FillDictByMenuId(int moduleElementId)
        {
            int varLink = GetVarLink(moduleElementId);

            // dict_state_list returns the dictionary for this variant; only the first table is
            // kept, and Total starts as its unfiltered row count.
            var dataSet = SqlCommon.ExecuteDataSet(string.Format("exec dict_state_list {0}", varLink));

            drows = dataSet.Tables[0].Rows.Cast<DataRow>();
            Total = dataSet.Tables[0].Rows.Count;
        }

        /// <summary>
        /// Общее количество элементов словаря
        /// </summary>
        public int Total { get; private set; }
        /// <summary>
        /// Количество строк для вывода
        /// </summary>
        public int LinesPerPage { get; set; }
        /// <summary>
        /// Поисковый запрос
        /// </summary>
        public string Query { get; set; }
        /// <summary>
        /// Вид поиска
        /// </summary>
        public string QType { get; set; }

        /// <summary>
        /// Возвращает словарь для вывода в таблице без учета текущей позиции курсора
        /// </summary>
        /// <param name="page">Номер страницы</param>
        /// <returns>список строк таблицы словаря.</returns>
        public List<Dictionary<string, object>> DictOnPage( int page )
        {
            // Rows are kept when their QType column, read as a string, contains Query; a null
            // Query matches every row, and a null or non-string cell counts as empty, so it
            // matches only an empty Query. Because the Where result is lazy, Count and each
            // ElementAt run the filter again from the first row.
            var modelreturn = new List<Dictionary<string, object>>();

            // Найдем строки удовл. условию
            var found = drows.Where( x => (x[QType] as string ?? "").Contains( Query ?? "" ) );
            // Найдем, сколько их
            Total = found.Count();

            // Определим строки для вывода
            for( int i = page * LinesPerPage; i < (page + 1) * LinesPerPage; i++ )
            {
                // Pages are zero-based: with LinesPerPage 10 and page 2 the loop runs i from 20 to
                // 29, and with 25 matching rows this check keeps only rows 20 to 24. A
                // LinesPerPage of 0 gives an empty list.
                if( i < Total )
                {
                    var row = found.ElementAt(i);
                    var param = new List<string>();

                    // Cell order is CACCOUNT, CORR_SNAME, CCORR, ACCOUNT, CORR; a DBNull CCORR
                    // becomes an empty string.
                    param.Add(row["CACCOUNT"].ToString());
                    param.Add(row["CORR_SNAME"].ToString());
                    param.Add(row["CCORR"] == DBNull.Value ? "" : row["CCORR"].ToString());
                    param.Add( row[ "ACCOUNT" ].ToString() );
                    param.Add( row[ "CORR" ].ToString() );

                    var gridrow = new Dictionary<string, object>();
                    // The row id joins ACCOUNT and CORR with a comma, so 15 and 7 give "15,7".
                    gridrow.Add("id", string.Format("{0},{1}", row["ACCOUNT"], row["CORR"]));
                    gridrow.Add("cell", param);

                    modelreturn.Add(gridrow);
                }
            }
            return modelreturn;
        }

        /// <summary>
        /// Возвращает таблицу с данными для согласующих документов
        /// </summary>
        /// <param name="moduleElementId">Идентификатор элемента модуля</param>
        public string GetData(int moduleElementId, long _account, long _corr, string _sdate)
        {
            // Any ArgumentException from GetVarLink reaches the caller before the table is built.
            int varLink = GetVarLink(moduleElementId);

            return GetDataByVarLink(varLink, _account, _corr, _sdate);
        }

        /// <summary>
        /// Возвращает таблицу с данными по согл. документу 
        /// </summary>
        /// <param name="varlink">Код переменной согласующих документов</param>
        /// <param name="_account">код основного счета</param>
        /// <param name="_corr">Код корреспондента</param>
        /// <param name="_sdate">Строка со значением даты расчета (формат dd.MM.yyyy)</param>
        public string GetDataByVarLink(int varlink, long _account, long _corr, string _sdate)
        {
            // The date must match dd.MM.yyyy exactly, with two-digit day and month; any other
            // shape throws FormatException before any query runs.
            var sdate = DateTime.ParseExact(_sdate, "dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo);
            string table;
            #region Получение перечня прямых кодов счетов для основного счета и корреспондирующего объекта

            // Сначала нужно узнать реальный код основного и корреспондирующего счетов
            // для последующего расчета с помощью хранимой процедуры AccStateShow.

            // Для этого выполняем соответствующую процедуру
            string query = "EXECUTE "
               + "[dbo].[Select_Dict_Account] "
               + "@nMode = 0, "
               + "@nLink = " + _account + ", "
               + "@cCode = Null, "
               + "@cSearch = '', "
               + "@cFields = 'key_fld = LTrim(Str(a.link)) + ''-'' + LTrim(Str(c.link))', "
               + "@cFrom = 'INNER JOIN [dbo].[T_Corr_Dict] tcd ON (tcd.[corr] = c.[link])\r\n\t\t\t\t\t\t"
               + "INNER JOIN [dbo].[T_Acc_Dict] tad ON (tad.[account] = a.[link])\r\n\t\t\t\t\t\t"
               + "INNER JOIN [dbo].[ReferSelect](" + varlink + ", ''DICTIONARY_ACCOUNT_TYPE'', Null) atp ON (atp.[record] = tad.[account_dict])\r\n\t\t\t\t\t\t"
               + "INNER JOIN [dbo].[ReferSelect](" + varlink + ", ''DICTIONARY_CORR_TYPE'', Null) ctp ON (ctp.[record] = tcd.[corr_dict])\r\n\t\t\t\t\t\t', "
               + "@cWhere = ' a.state = 1 AND t.corr=" + _corr + " ', "
               + "@cInto = '', "
               + "@GroupAccount = 0, "
               + "@SumKindCode = Null";
            // The dictionary procedure narrows accounts by the variant's account and correspondent
            // types, the given account link, active state and the given correspondent; only the
            // first returned row is used, and an empty or missing result throws.
            DataSet ds = SqlCommon.ExecuteDataSet(query);
            if( ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0 )
            {
                throw new Exception("Словарь вернул неверное значение или не найден счет по данным словаря.");
            }
            // BACCOUNT, ACCOUNT and CORR each become the text of their 64-bit value, or the SQL
            // literal NULL when DBNull, so they can be placed straight into the next batch.
            DataRow dr = ds.Tables[0].Rows[0];
            string caccount = dr["CACCOUNT"].ToString(); // строка со всеми кодами основных счетов по словарю
            // код счета вознаграждения
            string baccount = (dr["BACCOUNT"] == DBNull.Value ? "NULL" : Convert.ToInt64(dr["BACCOUNT"]).ToString());
            // код счета
            string account = (dr["ACCOUNT"] == DBNull.Value ? "NULL" : Convert.ToInt64(dr["ACCOUNT"]).ToString());
            // корреспондент
            string corr = (dr["CORR"] == DBNull.Value ? "NULL" : Convert.ToInt64(dr["CORR"]).ToString());

            #endregion

            // The batch registers the account triple under a fresh GUID in Sys_Control_Corr_Acc,
            // runs AccStateShow with that GUID and the end date, deletes the registration row,
            // then calls AccStateShow with only the variant to fetch column descriptions; the
            // registration row exists only while the first call, which receives its @RID, runs.
            query = @"
				declare @RID uniqueidentifier set @RID=newid()
						
				INSERT [dbo].[Sys_Control_Corr_Acc](RID,account,baccount,corr)
					select @RID,{1},{2},{3}

				EXECUTE [dbo].[AccStateShow] @RID = @RID,
					@nLink = {0}, @cEndDate = '{4}'

				DELETE FROM [dbo].[Sys_Control_Corr_Acc] WHERE [rid] =
					@RID

				-- Поля
				EXECUTE [dbo].[AccStateShow] @nLink = {0}
			";
            // Placeholders are variant, account, baccount, correspondent and date; the parsed date
            // is written as yyyyMMdd for the @cEndDate literal.
            query = string.Format(query, varlink, account, baccount, corr, sdate.ToString("yyyyMMdd"));
            ds = SqlCommon.ExecuteDataSet(query);

            DataTable tableData = null, colNames = null;
            // With exactly three result tables the data comes first and the column descriptions
            // second; with more than three the order is reversed; with fewer, or a null DataSet,
            // both stay null and an empty string is returned.
            if( ds != null && ds.Tables.Count == 3 )
            {
                tableData = ds.Tables[0];
                colNames = ds.Tables[1];
            }
            else if( ds != null && ds.Tables.Count > 3 )
            {
                tableData = ds.Tables[1];
                colNames = ds.Tables[0];
            }

            table = "";
            // Each colNames row describes one output column: field_data names the data column,
            // title gives the header and a non-empty input_mask marks it numeric; the column whose
            // field_data is "checked" is left out of every row.
            if( colNames != null && colNames.Rows.Count > 0 )
            {
                table += "<table class=\"accstate_table\" cellspacing=\"0\">";
                table += "<tr>";
                foreach( DataRow row in colNames.Rows )
                {
                    if( "checked".CompareTo(row["field_data"]) != 0 )
                        table += "<th>" + System.Web.HttpUtility.HtmlEncode(row["title"].ToString()) + "</th>";
                }
                table += "</tr>";
                // totalrow only borrows the data table's schema to hold a running sum per column
                // and is never added to the table; each described column starts at 0 so the first
                // addition has a number to read.
                var totalrow = tableData.NewRow();
                foreach( DataRow row in colNames.Rows )
                {
                    totalrow[row["field_data"].ToString()] = 0;
                }
                // iRow alternates 1, 0, 1, so body rows get classes row1, row0, row1 and so on.
                int iRow = 1;
                foreach( DataRow row in tableData.Rows )
                {
                    table += string.Format("<tr class=\"row{0}\">", iRow);
                    iRow = 1 - iRow;

                    foreach( DataRow rowName in colNames.Rows )
                    {
                        if( "checked".CompareTo(rowName["field_data"]) != 0 )
                        {
                            // The cell text comes from ToString, so DBNull gives an empty string;
                            // text columns are HTML-encoded and empty ones shown as &nbsp;,
                            // numeric ones are not encoded because they are reformatted.
                            string value = row[ rowName["field_data"].ToString() ].ToString();
                            string format = rowName["input_mask"].ToString();
                            if( !string.IsNullOrEmpty( format ) )
                            {
                                double val = Convert.ToDouble( value );
                                var totalval = Convert.ToDouble( totalrow[ rowName[ "field_data" ].ToString() ] );
                                totalrow[ rowName[ "field_data" ].ToString() ] = ( val + totalval );
                                value = val.ToString("#,0.00");
                                table += string.Format("<td style=\"text-align:right\">{0}</td>",
                                    string.IsNullOrEmpty(value) ? "&nbsp;" : value);
                            }
                            else
                                table += string.Format( "<td>{0}</td>", 
                                    string.IsNullOrEmpty(value) ? "&nbsp;" : System.Web.HttpUtility.HtmlEncode(value) );
                        }
                    }

                    table += "</tr>";
                }

                // The closing row repeats the column layout: numeric columns show their sums, 0.00
                // when there were no data rows, and other columns get a blank cell.
                table += "<tr class=\"row_sum\">";
                foreach( DataRow rowName in colNames.Rows )
                {
                    if( "checked".CompareTo(rowName["field_data"]) != 0 )
                    {
                        string format = rowName["input_mask"].ToString();
                        if( !string.IsNullOrEmpty( format ) )
                        {
                            var totalval = Convert.ToDouble( totalrow[ rowName[ "field_data" ].ToString() ] );
                            var value = totalval.ToString("#,0.00");
                            table += string.Format("<td style=\"text-align:right\">{0}</td>",
                                string.IsNullOrEmpty(value) ? "&nbsp;" : value);
                        }
                        else
                            table += "<td>&nbsp;</td>";
                    }
                }

                table += "</tr>";

                table += "</table>";
            }
            return table;
        }

        /// <summary>
        /// Возвращает данные по согл. документу 
        /// </summary>
        /// <param name="varlink">Код переменной согласующих документов</param>
        /// <param name="account">код основного счета</param>
        public Dictionary<string, object> GetData2011(int varlink, long account)
        {
            // Unlike GetDataByVarLink, this asks AccStateShow directly for one account with
            // @nEBudget = 1, with no registration row and no date.
            string query = @"
				EXECUTE [dbo].[AccStateShow] 
					@nLink = {0}, @nAccount = {1}, @nEBudget = 1
			";
            query = string.Format(query, varlink, account);
            DataSet ds = SqlCommon.ExecuteDataSet(query);


            DataTable tableData = null, colNames = null;
            // Tables are picked by the same count rule; a third table, when present, also carries
            // the correspondent returned at the end.
            if( ds != null && ds.Tables.Count == 3 )
            {
                tableData = ds.Tables[0];
                colNames = ds.Tables[1];
            }
            else if( ds != null && ds.Tables.Count > 3 )
            {
                tableData = ds.Tables[1];
                colNames = ds.Tables[0];
            }

            // Column descriptions are sorted by order_number, so header, body and sum cells all
            // follow that order; without a column table it stays null and no HTML is built.
            DataRow[] drColLink = colNames != null ? colNames.Select("", "order_number") : null;

            string table = "";
            if( colNames != null && colNames.Rows.Count > 0 )
            {
                table += "<table class=\"accstate_table\" cellspacing=\"0\">";
                table += "<tr>";
                // A fixed leading column holds each row's bk_name, so every body and sum row also
                // starts with one extra cell.
                table += "<th>Наименование БК</th>";

                foreach( DataRow row in drColLink )
                {
                    if( "checked".CompareTo(row["field_data"]) != 0 )
                        table += "<th>" + System.Web.HttpUtility.HtmlEncode(row["title"].ToString()) + "</th>";
                }
                table += "</tr>";
                var totalrow = tableData.NewRow();
                foreach( DataRow row in drColLink )
                {
                    totalrow[row["field_data"].ToString()] = 0;
                }
                int iRow = 1;
                foreach( DataRow row in tableData.Rows )
                {
                    table += string.Format("<tr class=\"row{0}\">", iRow);
                    iRow = 1 - iRow;
                    // Текст
                    var bk_name = System.Web.HttpUtility.HtmlEncode(row[ "bk_name" ].ToString().Replace( "'", "")).Replace(" ","&nbsp;");
                    // bk_name loses apostrophes because it goes inside single-quoted title
                    // attributes, is HTML-encoded and has spaces turned into &nbsp; so it does not
                    // wrap; the same string fills the tooltip and the visible cell.
                    table += string.Format( "<td style='overflow:hidden' width='300'><acronym title='{0}'>{0}</acronym></td>", bk_name );
                    foreach( DataRow rowName in drColLink )
                    {
                        if( "checked".CompareTo( rowName[ "field_data" ] ) != 0 )
                        {
                            string value = row[ rowName["field_data"].ToString() ].ToString();
                            string format = rowName["input_mask"].ToString();
                            if( !string.IsNullOrEmpty( format ) )
                            {
                                double val = Convert.ToDouble( value );
                                var totalval = Convert.ToDouble( totalrow[ rowName[ "field_data" ].ToString() ] );
                                totalrow[ rowName[ "field_data" ].ToString() ] = ( val + totalval );
                                value = val.ToString( "#,0.00" );
                                table += string.Format( "<td style=\"text-align:right\">{0}</td>",
                                    string.IsNullOrEmpty( value ) ? "&nbsp;" : value );
                            }
                            else
                                table += string.Format(  "<td>{0}</td>", 
                                    string.IsNullOrEmpty( value ) ? "&nbsp;" : System.Web.HttpUtility.HtmlEncode( value ) );
                        }
                    }

                    table += "</tr>";
                }

                table += "<tr class=\"row_sum\">";
                // Blank cell under the leading name column.
                table += "<td>&nbsp;</td>";
                foreach( DataRow rowName in drColLink )
                {
                    if( "checked".CompareTo( rowName[ "field_data" ] ) != 0 )
                    {
                        string format = rowName["input_mask"].ToString();
                        if( !string.IsNullOrEmpty( format ) )
                        {
                            var totalval = Convert.ToDouble( totalrow[ rowName[ "field_data" ].ToString() ] );
                            var value = totalval.ToString( "#,0.00" );
                            table += string.Format( "<td style=\"text-align:right\">{0}</td>",
                                string.IsNullOrEmpty( value ) ? "&nbsp;" : value );
                        }
                        else
                            table += "<td>&nbsp;</td>";
                    }
                }

                table += "</tr>";
                table += "</table>";
            }
            // Correspondent details come from the first row of the third table; without it
            // corrname is null and corr is 0.
            DataRow corrRow = ds != null && ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 ? ds.Tables[2].Rows[0] : null;
            // The table key holds the HTML, which is empty when no column descriptions came back.
            return new Dictionary<string, object>
            {
                {"table", table},
                {"corrname", corrRow == null ? null : corrRow["corr_name"] as string },
                {"corr", corrRow == null ? 0L : Convert.ToInt64(corrRow["corr"])}
            };
        }


        /// <summary>
        /// Получение списка разрешенных привязанных документов
        /// </summary>
        /// <returns></returns>
        public static List<Dictionary<string, object>> GetAllowedAccStates( string server, string database, string qtype, string query )
        {
            var modelreturn = new List<Dictionary<string, object>>();
            // Uses a connection string built for the given server and database.
            var ds = SqlCommon.ExecuteDataSet( SqlCommon.getConnString( server, database ), 
                "execute [dbo].[LIST] @cObjCode = 'DOCUMENTS_ACCSTATE'" );
            if( ( (ds != null ) && ( ds.Tables.Count != 0 ) ) )
            {
                foreach( DataRow row in ds.Tables[ 0 ].Rows )
                {
                    // qtype "Name" keeps rows whose name contains query, "Link" matches against
                    // the link's text, and any other value keeps every row; continue skips a row
                    // failing its filter.
                    switch( qtype )
                    {
                    case "Name":
                        if( !row[ "name" ].ToString().Contains( query ) )
                            continue;
                        break;
                    case "Link":
                        if( !row[ "link" ].ToString().Contains( query ) )
                            continue;
                        break;
                    }
                    // Each grid row has cells link and name, and its id is the link as text.
                    var param = new List<string>();
                    param.Add( row[ "link" ].ToString() );
                    param.Add( row[ "name" ].ToString() );

                    var gridrow = new Dictionary<string, object>();
                    gridrow.Add( "id", string.Format( "{0}", row[ "link" ] ) );
                    gridrow.Add( "cell", param );

                    modelreturn.Add( gridrow );
                }
            }
            return modelreturn;
        }

        /// <summary>
        /// Получение списка всех доступных согласующих документов
        /// </summary>
        /// <returns></returns>
        public static List<KeyValuePair<int, string>> GetAvailableAccStateForId( int id )
        {
            var listTable = new List<KeyValuePair<int, string>>();

            // Each row of the first table becomes a pair of link and name; the (int) cast needs
            // link to be a 32-bit integer column, and a DBNull name becomes null.
            var ds = SqlCommon.ExecuteDataSet(string.Format("exec [dbo].[AccStateShowPrepare] @nAccount = {0}", id));
            foreach( DataRow line in ds.Tables[0].Rows )
            {
                var pair = new KeyValuePair<int, string>((int)line["link"], line["name"] as string);
                listTable.Add(pair);
            }

            return listTable;
        }
    }
}
