/*
 * Lists document types, keeps the field choices saved for each type, and passes documents through
 * the stored procedures that produce text for signing and store signatures. Static methods that
 * take a server and database build a connection string for that database. The constructor and
 * SaveDocListProps use SqlCommon's default connection. GetTextToSigning and SetSignature both send
 * their document links inside one transaction, and SetSignature strips the HTML wrapper from the
 * returned text with CleanSignatureText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Allabex.MCUB;

namespace Allabex.MCUB.Models
{
    public class Document
    {

        /// <summary>
        /// Доступные документы
        /// </summary>
        public static List<Dictionary<string, object>> GetAllowedDocuments(string server, string database, string qtype, string query)
        {
            // Each item has an "id" holding the object code and a "cell" list holding the code,
            // then the name.
            var list = new List<Dictionary<string, object>>();

            DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(server, database), "select s_objects.code,s_objects.name from s_objects,gate where gate.node_type='NODE_DOC_SYS' and s_objects.link=gate.object order by s_objects.name");
            if (ds != null && ds.Tables.Count != 0)
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    // "Name" and "Code" keep only rows whose field contains query as a
                    // case-sensitive substring, and any other qtype keeps every row.
                    switch (qtype)
                    {
                        case "Name":
                            if (!r["name"].ToString().Contains(query))
                                continue;
                            break;
                        case "Code":
                            if (!r["code"].ToString().Contains(query))
                                continue;
                            break;
                    }

                    var cellValues = new List<string>();
                    cellValues.Add(r["code"].ToString());
                    cellValues.Add(r["name"].ToString());

                    var item = new Dictionary<string, object>();
                    item.Add("id", string.Format("{0}", r["code"]));
                    item.Add("cell", cellValues);

                    list.Add(item);
                }
            }

            return list;
        }

        public Dictionary<string, Object> SelectedDocuments;

        public Document()
        {
            
            // Maps each module element value of the document-list type to the matching object's
            // name, and a repeated value keeps the last name read.
            var ret = new Dictionary<string, Object>();

            DataSet ds = SqlCommon.ExecuteDataSet(string.Format("select m.value,o.name from mcub_module_elements m, s_objects o where m.type={0} and convert(varchar,m.value)=o.code order by o.name", (int)ModuleElementsTypes.DocumentList));
            if (ds != null && ds.Tables.Count != 0)
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    ret[string.Format("{0}", r["value"])] = string.Format("{0}", r["name"]);
                }
            }

            this.SelectedDocuments = ret;
        }

        public static string[,] GetDocumentFields(string server, string db, string docCode)
        {
            // Returns one row per DOCUMENT_FIELD node. Column 0 is "1" if the field is saved in
            // mcubDocFields for this docCode and "0" otherwise, column 1 is the field code and
            // column 2 its name. For fields A and B with only B saved, the rows are {"0","A",...}
            // and {"1","B",...}.
            DataTable dt = SqlCommon.ExecuteDataTable(SqlCommon.getConnString(server, db), string.Format("exec neo_get_objects_list @cObj='{0}'", (docCode ?? "").Replace("'", "''")));
            DataRow[] r = dt.Select("node_type='DOCUMENT_FIELD'");

            // Получение отмеченных полей документа из таблицы mcubDocFields
            DataTable tb = SqlCommon.ExecuteDataTable(string.Format("select * from mcubDocFields where docCode='{0}'", (docCode ?? "").Replace("'", "''")));
            string[,] result = new string[r.Length, 3];

            for (int i = 0; i < r.Length; i++)
            {
                // В ячейку записываем "0"
                result[i, 0] = "0";
                
                // 1 - столбец, код свойства
                result[i, 1] = r[i]["code"].ToString();

                // 2 - столбец, название свойства
                result[i, 2] = r[i]["name"].ToString();

                // Each field is checked against every saved row, so the cost grows with both
                // counts.
                foreach (DataRow rr in tb.Rows)
                {
                    if (rr["field"].ToString() == result[i, 1])
                    {
                        result[i, 0] = "1";
                    }
                }
            }

            return result;
        }

        public static List<KeyValuePair<string, string>> GetTextToSigning(string Server, string Database, string docCode, string[] links)
        {
            string linkHtml = "";
            int i;
            // Every link goes through Convert.ToInt32, so a non-numeric link throws before any SQL
            // is sent.
            for (i = 0; i < links.Length; i++)
            {
                linkHtml += String.Format("insert dbo.sys_link (rid,link) values(@RID,{0})\n", Convert.ToInt32(links[i]));
            }
            String sql = String.Format
                (
                @"begin tran
                    declare @RID uniqueidentifier
                    set @RID=newid()
                    {0}
                    exec dbo.SIGNGETTEXT @ObjCode ='{1}', @RID = @RID, @Mode = 'SIGN'
                  commit"
                        ,
                        linkHtml
                        ,
                        docCode.Replace("'", "''")
                );
            DataSet dsText = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(Server, Database), sql);
            List<KeyValuePair<string, string>> text = new List<KeyValuePair<string, string>>();
            // Returns pairs of link and text in result order, or an empty list when the procedure
            // returns no rows.
            if (dsText.Tables.Count > 0 && dsText.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow rowText in dsText.Tables[0].Rows)
                {
                    text.Add(new KeyValuePair<string, string>(rowText["link"].ToString(), rowText["text"].ToString()));
                }
            }
            return text;
        }

        public static String CleanSignatureText(String sign_result)
        {
            // Only these exact uppercase wrapper strings are removed. Renaming "BODY {" to "_BODY
            // {" keeps the returned style rule from matching a BODY element.
            sign_result = sign_result.Replace("<HTML><HEAD><META HTTP-EQUIV=CONTENT-TYPE CONTENT=\"TEXT/HTML; CHARSET=WINDOWS-1251\">", "");
            sign_result = sign_result.Replace("</HEAD><BODY>", "");
            sign_result = sign_result.Replace("</BODY></HTML>", "");
            sign_result = sign_result.Replace("BODY {", "_BODY {");
            return sign_result;
        }

        public static String SetSignature(String Server, String Database, String ObjCode, String[] links, String[] signs)
        {
            String linkHtml = "";
            int i;
            // links and signs are read pairwise by index, so signs needs at least as many entries
            // as links.
            for (i = 0; i < links.Length; i++)
            {
                linkHtml += String.Format("insert #abc (link,[signature]) select {0}, '{1}'"
                                        ,
                                        Convert.ToInt32(links[i]),
                                        signs[i].Replace("'", "''")
                                    );
            }
            // The temporary table #abc is filled and dropped within the same transaction and is
            // passed to web_sign_DocsSign by name.
            String sql = String.Format
                (
                @"begin tran
                    create table #abc (link int, [signature] text)" + linkHtml +
                @"exec web_sign_DocsSign @cDocCode='{0}', @cTableLinks='#abc', @xmlLinks=null
                    drop table #abc
                commit"
                        ,
                        ObjCode.Replace("'", "''")
                );
            DataSet result = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(Server, Database), sql);
            // The first row of the first result table is read without checks, so an empty result
            // throws.
            return CleanSignatureText(result.Tables[0].Rows[0]["htmlcode"].ToString()); 
        }

        public static void SaveDocListProps(string fields,string docCode)
        {
        // void метод - только сохраняет переданные параметры.
            string[] fieldCodes = fields.Split(',');
            // Replaces all saved fields for the code by deleting the old rows, then inserting one
            // row per comma-separated code. An empty fields string inserts one empty code, and
            // values are not trimmed, so "A, B" stores " B".
            SqlCommon.ExecuteNonQuery(string.Format("delete from mcubDocFields where docCode='{0}'", (docCode ?? "").Replace("'", "''")));
            foreach (string field in fieldCodes)
            {
                SqlCommon.ExecuteNonQuery(string.Format("insert into mcubDocFields(docCode,Field)values('{0}','{1}')", (docCode ?? "").Replace("'", "''"), field.Replace("'", "''")));
            }

        }
    }
}
