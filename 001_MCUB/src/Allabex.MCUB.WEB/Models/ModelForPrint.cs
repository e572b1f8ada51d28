/*
 * Gathers what a report or document printout needs (data set, settings table, layout template and
 * title) from a chosen server and database, and records where the rendered file is cached. The
 * constructor resolves the report link, reads any existing cache path and, for reports, the report
 * number. FillReportDS or FillDocDS then loads data, settings and template in that order;
 * getTemplate reads RepNastr and Mode, so the settings must come first. Setting PathToCashedFile
 * to a non-empty value inserts or updates the matching mcubReportCashe row, keyed by link, server,
 * database and date.
 */
using Base;
using Allabex.MCUB.Core;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.MCUB.Models
{
    public class ModelForPrint
    {
        public DataSet DS { get; set; }
        public DataTable RepNastr { get; set; }
        public DataSet Template { get; set; }
        public string TemplateName { get; set; }

        private string m_path;
        public string PathToCashedFile
        {
            get { return m_path; }
            // Upsert by count: when no row matches the four keys a row is inserted, otherwise the
            // matching row gets the new path. The commands read LinkReport, Server, Database,
            // DateReport, VirtPath and PhisPath, so those must be set before this property.
            set
            {
                m_path = value;
                if (!string.IsNullOrEmpty(m_path))
                {
                    // ExecuteScalar returns a string here, so the count is compared with the text
                    // "0".
                    string cnt = SqlCommon.ExecuteScalar(CasheCommand("select count(*) from mcubReportCashe where LinkRep=@LinkRep and Server =@Server and Base=@Base and Date=@Date"));
                    if (cnt=="0")
                    {
                        SqlCommon.ExecuteSQLCommand(CasheCommand("insert into mcubReportCashe(LinkRep,Server,Base,Date,Path)values(@LinkRep,@Server,@Base,@Date,@Path)"));
                    }
                    else
                    {
                        SqlCommon.ExecuteSQLCommand(CasheCommand("update mcubReportCashe set LinkRep=@LinkRep,Server=@Server,Base=@Base,Date=@Date,Path=@Path where LinkRep=@LinkRep and Server=@Server and Base=@Base and Date=@Date"));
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
        //Признак 0-отчет, 1-документ
        public string Mode { get; set; }
        //Код документа
        public string DocCode { get; set; }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; null passes
        /// through unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Команда к кэшу отчетов с параметрами @LinkRep, @Server, @Base, @Date (и @Path, когда путь задан)
        /// </summary>
        private SqlCommand CasheCommand(string query)
        {
            // A null Server or Database is bound as the text "null" and a null date as an empty
            // string, so the keys always carry a value. @Path is added only when a path is set,
            // and it is stored as a physical path. The VirtPath prefix is replaced by PhisPath and
            // slashes become backslashes: /cache/r.xls with VirtPath /cache and PhisPath D:\c
            // gives D:\c\r.xls.
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.AddWithValue("@LinkRep", LinkReport);
            cmd.Parameters.AddWithValue("@Server", Server ?? "null");
            cmd.Parameters.AddWithValue("@Base", Database ?? "null");
            cmd.Parameters.AddWithValue("@Date", DateReport ?? "");
            if (m_path != null)
                cmd.Parameters.AddWithValue("@Path", m_path.Replace(VirtPath,PhisPath).Replace("/","\\"));
            return cmd;
        }

        /// <summary>
        /// Chooses the template name with NewLib.CalcTemplName, passing the report number for Mode
        /// "0", the document code otherwise, and always a null document type. It first asks the
        /// database procedure m_get_shabl_prop. A database error is logged and leaves an empty
        /// DataSet.
        /// </summary>
        public void getTemplate(){
            string DocType = null;

            using (SqlConnection conn = SqlCommon.NewSqlConnection(Server, Database)) 
            {
                if (Mode == "0") 
                {
                    TemplateName = NewLib.CalcTemplName(RepNum, Mode, DocType, RepNastr, conn);
                } else {
                    TemplateName = NewLib.CalcTemplName(DocCode, Mode, DocType, RepNastr, conn);
                }           

                Template = new DataSet();
                try
                {
                    Logger.Debug("Получение шаблона из базы");
                    Template = SqlCommon.ExecuteDataSet(conn, string.Format("exec m_get_shabl_prop '{0}'", SqlText(this.TemplateName)));
                }
                catch (Exception ex)
                {
                    Logger.Warn("Ошибка при получении шаблона из базы " + ex.Message);
                }
            }
            // Falls back to the template file in Vars.ReportDir when the database returned no
            // tables, including after a caught error.
            if (Template.Tables.Count == 0)
            {
                try
                {
                    Logger.Debug("Получение шаблона из файла " + Vars.ReportDir.Trim(new char[] { '\\' }) + "\\" + this.TemplateName);
                    CellConvert.CellConvert cellConvert = new CellConvert.CellConvert();
                    this.Template = cellConvert.ConvertToDataSet((Vars.ReportDir.TrimEnd(new char[] { '\\' }) + "\\" + this.TemplateName), true);


                    // A null conversion result is only logged, and Template is left null for the
                    // caller.
                    if (this.Template == null)
                    {
                        Logger.Error(string.Format("Не удалось конвертировать шаблон. Число ошибок: {0}. Ошибки: {1}", cellConvert.ErrorsCount, cellConvert.Errors));
                    }
                }
                catch (Exception ex2)
                {
                    Logger.Error(string.Format("Ошибка при чтении шаблона из файла {0} в датасет", Vars.ReportDir.Trim(new char[] { '\\' }) + "\\" + this.TemplateName), ex2);
                    throw ex2;
                }
            }

        }

        public ModelForPrint(string code,string server, string database, string dateReport, string nameFile, string virtPath, string phisPath, string mode, string docCode)
        {
            string codeLink = code;
            // In report mode, code is a report code that is translated to its object_var link;
            // otherwise code is used directly as the link.
            if (mode=="0") {
                codeLink = SqlCommon.GetScalar(string.Format("select link from object_var where code='{0}'", SqlText(code)), SqlCommon.getConnString(server, database));
            }
            LinkReport = codeLink;            

            Server = server;
            Database = database;
            DateReport = dateReport;
            VirtPath = virtPath;
            PhisPath = phisPath;
            // Assigning the looked-up path runs the setter, so a found path is written back to the
            // same row. A null or empty result skips the cache write.
            PathToCashedFile =  SqlCommon.ExecuteScalar(CasheCommand("select path from McubReportCashe where LinkRep=@LinkRep and Server=@Server and Base=@Base and Date=@Date"));
            NameFile = nameFile;
            
            if (mode=="0") {
                // For reports, link_self of the resolved link becomes RepNum, which getTemplate
                // uses to choose the template.
                RepNum = SqlCommon.GetScalar(string.Format("select link_self from object_var where link={0}", codeLink), SqlCommon.getConnString(server, database));
            }
            Mode = mode;
            DocCode = docCode;
        }

        /// <summary>
        /// The date sits inside a literal that is itself nested in the outer command text, so its
        /// quotes are doubled twice. O'X becomes O''''X; after the outer literal is unquoted it is
        /// O''X, which is still properly escaped for the inner one.
        /// </summary>
        public void FillReportDS()
        {
            // заголовок
            string cQuery = string.Format("select name from object_var where link='{0}'", SqlText(LinkReport));
            this.Title = SqlCommon.ExecuteScalar(SqlCommon.getConnString(this.Server, this.Database), cQuery);

            // данные
            SqlCommand cmd = new SqlCommand(string.Format("execute m_exec_squery_var @LinkRep,'','', '@dDate=''{0}'''", SqlText(SqlText(DateReport))));
            cmd.Parameters.AddWithValue("@LinkRep", this.LinkReport);
            using (SqlConnection conn = SqlCommon.NewSqlConnection(this.Server, this.Database))
            {
                this.DS = SqlCommon.ExecuteDataSet(conn, cmd);
            }
            // An empty result (no tables, or no rows in the first table) is turned into null, so
            // callers only need to test DS for null.
            if ((this.DS == null) || (this.DS.Tables.Count == 0) || (this.DS.Tables[0].Rows.Count == 0))
            {
                this.DS = null;
            }

            // настройки
            using (SqlConnection conn = SqlCommon.NewSqlConnection(this.Server, this.Database))
            {
                // LinkReport must parse as an integer here; otherwise Convert.ToInt32 throws.
                this.RepNastr = NewLib.getRepNastr(Convert.ToInt32(this.LinkReport), conn);
            }

            // шаблон
            getTemplate();

            // добавим в настройки название отчета
            this.RepNastr.Rows.Add("REPORT_NAME", this.NameFile);
        }

        /// <summary>
        /// Same order as FillReportDS. The title comes from s_objects by DocCode, the data from
        /// NewLib.getDocData with LinkReport as the document link, and the settings are looked up
        /// by DocCode.
        /// </summary>
        public void FillDocDS() 
        {
            // заголовок
            string cQuery = string.Format("select name from s_objects where code='{0}'", SqlText(this.DocCode));
            this.Title = SqlCommon.ExecuteScalar(SqlCommon.getConnString(this.Server, this.Database), cQuery);

            // данные
            using (SqlConnection conn = SqlCommon.NewSqlConnection(this.Server, this.Database))
            {
                this.DS = NewLib.getDocData(this.DocCode, this.LinkReport.ToString(), null, null, conn);
            }
            if ((this.DS == null) || (this.DS.Tables.Count == 0) || (this.DS.Tables[0].Rows.Count == 0))
            {
                this.DS = null;
            }

            // настройки
            using (SqlConnection conn = SqlCommon.NewSqlConnection(this.Server, this.Database))
            {
                this.RepNastr = NewLib.getRepNastr(this.DocCode, conn);
            }

            // шаблон
            getTemplate();

            // добавим в настройки параметры
            this.RepNastr.Rows.Add("REPORT_NAME", this.NameFile);
        }
    }



}
