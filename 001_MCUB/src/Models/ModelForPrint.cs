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
            set
            {
                m_path = value;
                if (!string.IsNullOrEmpty(m_path))
                {
                    string cnt = SqlCommon.GetScalar(string.Format("select count(*) from mcubReportCashe where LinkRep={0} and Server ='{1}' and Base='{2}' and Date='{3}'",
                                                                    LinkReport,Server==null?"null":SqlText(Server),Database==null?"null":SqlText(Database),SqlText(DateReport)));
                    if (cnt=="0")
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("insert into mcubReportCashe(LinkRep,Server,Base,Date,Path)values({0},'{1}','{2}','{3}','{4}')",
                                                                    LinkReport,Server==null?"null":SqlText(Server),Database==null?"null":SqlText(Database),SqlText(DateReport),SqlText(m_path.Replace(VirtPath,PhisPath).Replace("/","\\"))));
                    }
                    else
                    {
                        SqlCommon.ExecuteNonQuery(string.Format("update mcubReportCashe set LinkRep={0},Server='{1}',Base='{2}',Date='{3}',Path='{4}' where LinkRep={0} and Server='{1}' and Base='{2}' and Date='{3}'",
                                                                    LinkReport,Server==null?"null":SqlText(Server),Database==null?"null":SqlText(Database),SqlText(DateReport),SqlText(m_path.Replace(VirtPath,PhisPath).Replace("/","\\"))));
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

        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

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
            if (Template.Tables.Count == 0)
            {
                try
                {
                    Logger.Debug("Получение шаблона из файла " + Vars.ReportDir.Trim(new char[] { '\\' }) + "\\" + this.TemplateName);
                    CellConvert.CellConvert cellConvert = new CellConvert.CellConvert();
                    this.Template = cellConvert.ConvertToDataSet((Vars.ReportDir.TrimEnd(new char[] { '\\' }) + "\\" + this.TemplateName), true);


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
            if (mode=="0") {
                codeLink = SqlCommon.GetScalar(string.Format("select link from object_var where code='{0}'", SqlText(code)), SqlCommon.getConnString(server, database));
            }
            LinkReport = codeLink;            

            Server = server;
            Database = database;
            DateReport = dateReport;
            VirtPath = virtPath;
            PhisPath = phisPath;
            PathToCashedFile =  SqlCommon.ExecuteScalar(string.Format("select path from McubReportCashe where LinkRep={0} and Server='{1}' and Base='{2}' and Date='{3}'",
                                                                        LinkReport,Server==null?"null":SqlText(Server),Database==null? "null" : SqlText(Database), SqlText(DateReport)));
            NameFile = nameFile;
            
            if (mode=="0") {
                RepNum = SqlCommon.GetScalar(string.Format("select link_self from object_var where link={0}", codeLink), SqlCommon.getConnString(server, database));
            }
            Mode = mode;
            DocCode = docCode;
        }

        public void FillReportDS()
        {
            // заголовок
            string cQuery = string.Format("select name from object_var where link='{0}'", SqlText(LinkReport));
            this.Title = SqlCommon.ExecuteScalar(SqlCommon.getConnString(this.Server, this.Database), cQuery);

            // данные
            cQuery = string.Format("execute m_exec_squery_var {0},'','', '@dDate=''{1}'''", this.LinkReport, SqlText(SqlText(DateReport)));
            this.DS = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(this.Server, this.Database), cQuery);
            if ((this.DS == null) || (this.DS.Tables.Count == 0) || (this.DS.Tables[0].Rows.Count == 0))
            {
                this.DS = null;
            }

            // настройки
            using (SqlConnection conn = SqlCommon.NewSqlConnection(this.Server, this.Database))
            {
                this.RepNastr = NewLib.getRepNastr(Convert.ToInt32(this.LinkReport), conn);
            }

            // шаблон
            getTemplate();

            // добавим в настройки название отчета
            this.RepNastr.Rows.Add("REPORT_NAME", this.NameFile);
        }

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
