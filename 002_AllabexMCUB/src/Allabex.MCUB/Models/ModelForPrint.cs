/*
 * Gathers what printing a report or a document needs: the data set, the RepNastr settings table
 * and a template, and records where a generated file is cached. The constructor resolves the
 * report link and reads the cached path. FillReportDS (mode "0") or FillDocDS (other modes) then
 * loads the data and settings and calls getTemplate, which tries the database first and the report
 * directory second. Assigning PathToCashedFile writes to mcubReportCashe, so the properties it
 * reads must be set first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Allabex.MCUB.Core;
using Allabex.CellConvert;

namespace Allabex.MCUB.Models
{
	public class ModelForPrint
	{
		public DataSet DS { get; set; }
		public DataTable RepNastr { get; set; }
		public DataSet Template { get; set; }
		public string TemplateName { get; set; }

		private static string EscapeSql(string s)
		{
			// Doubles single quotes for SQL string literals, and null stays null.
			return s == null ? null : s.Replace("'", "''");
		}

		private string m_path;
		public string PathToCashedFile
		{
			get { return m_path; }
			set
			{ m_path = value;
				// A null or empty path writes nothing. Otherwise a row keyed by link, server,
				// database and date is inserted or updated, and a null server or database is
				// stored as the text "null".
				if (!String.IsNullOrEmpty(m_path))
				{
					string res = SqlCommon.GetScalar(string.Format(@"select count(*) from mcubReportCashe where LinkRep='{0}' and Server ='{1}' and Base='{2}' and Date='{3}'",
                              EscapeSql(LinkReport), EscapeSql(Server==null ? "null":Server), EscapeSql(Database==null ? "null": Database), EscapeSql(DateReport)));
					//Если еще нет записей, делаем новую запись.

					if (res == "0")
					{
						// The stored path has VirtPath replaced with PhisPath and backslashes
						// turned into slashes, so VirtPath must be non-empty.
						SqlCommon.ExecuteNonQuery(string.Format(@"insert into mcubReportCashe(LinkRep,Server,Base,Date,Path)values('{0}','{1}','{2}','{3}','{4}')",
                                EscapeSql(LinkReport), EscapeSql(Server==null ? "null":Server), EscapeSql(Database==null ? "null": Database), EscapeSql(DateReport), EscapeSql(m_path.Replace(VirtPath, PhisPath).Replace("\\", "/"))));
					}
					else
					{
						SqlCommon.ExecuteNonQuery(string.Format(@"update mcubReportCashe set LinkRep='{0}',Server='{1}',Base='{2}',Date='{3}',Path='{4}' where LinkRep='{0}' and Server='{1}' and Base='{2}' and Date='{3}'",
                                EscapeSql(LinkReport), EscapeSql(Server==null ? "null" : Server), EscapeSql(Database==null? "null" : Database), EscapeSql(DateReport), EscapeSql(m_path.Replace(VirtPath, PhisPath).Replace("\\", "/"))));
					}
				}
			}
		}

		public string Server { get; set; }
		public string Database { get; set; }
		public string LinkReport { get; set; }
		public string DateReport { get; set; }
		public string NameFile { get; set; }
		public string VirtPath { get; set; }
		public string PhisPath { get; set; }
		public string RepNum { get; set; }
		public string Title { get; set; }

		public string Mode { get; set; }
		public string DocCode { get; set; }

		/// <summary>
		/// Сделать запрос на получение шаблона, поместить в датасет
		/// </summary>
		public void getTemplate()
		{
			string repType = null;

			using (var cn = SqlCommon.NewSqlConnection(Server, Database))
			{
				// Mode "0" computes the template name from RepNum, and any other mode computes it
				// from DocCode.
				if (Mode == "0")
				{
					TemplateName = NewLib.CalcTemplName(RepNum, Mode, repType, RepNastr, cn);
				}
				else
				{
					TemplateName = NewLib.CalcTemplName(DocCode, Mode, repType, RepNastr, cn);
				}
			
			
				Template = new DataSet();
				// A database failure is only logged, which leaves the empty data set so the file
				// fallback below runs.
				try
				{
					Logger.Debug("Получение шаблона из базы");
					Template = SqlCommon.ExecuteDataSet(cn, string.Format("exec m_get_shabl_prop '{0}'", EscapeSql(TemplateName)));
				}
				catch (Exception ex)
				{
					Logger.Warn("Ошибка при получении шаблона из базы " + ex.Message);
				}

			}

            //если шаблон не получен из базы, читаем его из файла в каталоге отчетов
			if (Template.Tables.Count == 0)
			{
				try
				{
                    Logger.Debug("Получение шаблона из файла " + Base.Vars.ReportDir.Trim('\\') + "/" + TemplateName);
					Allabex.CellConvert.CellConvert c = new Allabex.CellConvert.CellConvert();
                    Template = c.ConvertToDataSet(Base.Vars.ReportDir.TrimEnd('\\') + "/" + TemplateName, true);
					// A failed conversion is logged and leaves Template null.
					if (Template == null)
					{
						Logger.Error(String.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}",
													c.ErrorsCount, c.Errors));
					}
				}
				catch (Exception ex)
				{
                    Logger.Error(String.Format("Ошибка при чтении шаблона из файла {0} в датасет", Base.Vars.ReportDir.Trim('\\') + "/" + TemplateName), ex);
					throw ex;
				}
			}
		}





		public ModelForPrint(string code, string server, string database, string dateReport, string nameFile, 
			string virtPath, string phisPath, string mode, string docCode)
		{
			string linkRep = code;
			// In mode "0", code is a report code looked up in object_var to get its link. In other
			// modes, code is used as the link directly.
			if (mode == "0")
			{
				linkRep = SqlCommon.GetScalar(string.Format("select link from object_var where code='{0}'", EscapeSql(code)), SqlCommon.getConnString(server, database));
			}
			LinkReport = linkRep;

			Server = server;
			Database = database;
			DateReport = dateReport;

			VirtPath = virtPath;
			PhisPath = phisPath;

			// This assignment runs the cache setter, which needs LinkReport, Server, Database,
			// DateReport, VirtPath and PhisPath assigned above. A path found here is written back
			// to its own row.
			PathToCashedFile = SqlCommon.ExecuteScalar(string.Format(@"select path from McubReportCashe where LinkRep='{0}' and Server='{1}' and Base='{2}' and Date='{3}'",
                    EscapeSql(linkRep), EscapeSql(Server == null ? "null":Server), EscapeSql(Database == null ? "null" : Database), EscapeSql(DateReport)));

			NameFile = nameFile;

			if (mode == "0")
			{
				// RepNum is set only in mode "0", which matches getTemplate reading it only in
				// that mode.
				RepNum = SqlCommon.GetScalar(string.Format("select link_self from object_var where link='{0}'", EscapeSql(linkRep)), SqlCommon.getConnString(server, database));
			}

			Mode = mode;
			DocCode = docCode;

		}





		public void FillReportDS()
		{
			string query = string.Format("select name from object_var where link='{0}'", EscapeSql(LinkReport));
			Title = SqlCommon.ExecuteScalar(SqlCommon.getConnString(Server, Database), query);

			// DateReport is escaped twice because it sits in a literal nested inside the string
			// argument. For example, "a'b" becomes "a''''b", which the outer literal reads as
			// "a''b" and the inner one as "a'b".
			query = string.Format("execute m_exec_squery_var '{0}','','', '@dDate=''{1}'''", EscapeSql(LinkReport), EscapeSql(EscapeSql(DateReport)));
			DS = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(Server, Database), query);
			// An empty result is stored as null rather than as an empty data set.
			if (DS == null || DS.Tables.Count == 0 || DS.Tables[0].Rows.Count == 0)
			{
				DS = null;
			}

			using (var cn = SqlCommon.NewSqlConnection(Server, Database))
			{
				// LinkReport must parse as an integer here.
				RepNastr = NewLib.getRepNastr(Convert.ToInt32(LinkReport), cn);
			}

			getTemplate();
			// REPORT_NAME is appended after getTemplate, so the template name is computed without
			// it, and RepNastr must accept a row of three values.
			RepNastr.Rows.Add(new Object[] { "REPORT_NAME", NameFile, null });
		}

		public void FillDocDS()
		{
			string query = string.Format("select name from s_objects where code='{0}'", EscapeSql(DocCode));
			Title = SqlCommon.ExecuteScalar(SqlCommon.getConnString(Server, Database), query);

			using (var cn = SqlCommon.NewSqlConnection(Server, Database))
			{
				DS = NewLib.getDocData(DocCode, LinkReport, null, null, cn);
			}
			if (DS == null || DS.Tables.Count == 0 || DS.Tables[0].Rows.Count == 0)
			{
				DS = null;
			}

			using (var cn = SqlCommon.NewSqlConnection(Server, Database))
			{
				RepNastr = NewLib.getRepNastr(DocCode, cn);
			}

			getTemplate();
			RepNastr.Rows.Add(new Object[] { "REPORT_NAME", NameFile, null });
		}


	}
}
