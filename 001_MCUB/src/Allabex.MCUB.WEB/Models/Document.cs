/*
 * Reads document types and their fields from a chosen server and database, keeps the per-document
 * field selection in the application's own database, and drives signing. Signing takes two steps.
 * GetTextToSigning fetches the text to sign for a set of document links. SetSignature then submits
 * signatures paired with those links by index, and returns the resulting HTML with its page
 * wrapper removed by CleanSignatureText. The instance constructor loads the documents selected for
 * the module into a code-to-name map.
 */
using Allabex.MCUB.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allabex.MCUB.Models
{
    public class Document
    {
        public Dictionary<string, object> SelectedDocuments;

        public static List<Dictionary<string, object>> GetAllowedDocuments(string server, string database, string qtype, string query)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            System.Data.DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(server, database),
                "select s_objects.code,s_objects.name from s_objects,gate where gate.node_type='NODE_DOC_SYS' and s_objects.link=gate.object order by s_objects.name");
            if (ds != null && ds.Tables.Count != 0)
            {
                foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                {
                    // Name and Code filter with case-sensitive Contains, so query must not be null
                    // for them; any other qtype keeps every row.
                    switch (qtype)
                    {
                        case "Name":
                            {
                                if (!row["name"].ToString().Contains(query))
                                    continue;
                                break;
                            }
                        case "Code":
                            {
                                if (!row["code"].ToString().Contains(query))
                                    continue;
                                break;
                            }
                    }
                    // Each row becomes an id plus a cell list of code then name, the shape the
                    // grid actions page and serialize.
                    List<string> cell = new List<string>();
                    cell.Add(row["code"].ToString());
                    cell.Add(row["name"].ToString());
                    var document = new Dictionary<string, object>();
                    document.Add("id", String.Format("{0}", row["code"]));
                    document.Add("cell", cell);
                    result.Add(document);
                }
            }
            return result;
        }

        public Document()
        {
            var d = new Dictionary<string, object>();
            System.Data.DataSet ds = SqlCommon.ExecuteDataSet(
                "select m.value,o.name from mcub_module_elements m, s_objects o where m.type=4 and convert(varchar,m.value)=o.code order by o.name");
            if (ds != null && ds.Tables.Count != 0)
            {
                foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                {
                    // Dictionary.Add throws on a repeated key, so each selected value must appear
                    // only once in the result.
                    d.Add(String.Format("{0}", row["value"]), String.Format("{0}", row["name"]));
                }
            }
            SelectedDocuments = d;
        }

        /// <summary>
        /// Returns one row per field of the document, read from the chosen server and database,
        /// with the columns selected flag, code and name. The flag is "1" when the field is saved
        /// for this document in mcubDocFields, which is read through the default connection. With
        /// fields A and B and only B saved, the result is {"0","A",name}, {"1","B",name}.
        /// </summary>
        internal static string[,] GetDocumentFields(string server, string db, string docCode)
        {
            // A null docCode is treated as an empty code, and quotes are doubled before embedding.
            string docCodeSql = (docCode ?? "").Replace("'", "''");
            System.Data.DataTable dt = SqlCommon.ExecuteDataTable(SqlCommon.getConnString(server, db), String.Format("exec neo_get_objects_list @cObj='{0}'", docCodeSql));
            System.Data.DataRow[] rows = dt.Select("node_type='DOCUMENT_FIELD'");
            System.Data.DataTable dtDocFields = SqlCommon.ExecuteDataTable(String.Format("select * from mcubDocFields where docCode='{0}'", docCodeSql));
            string[,] data = new string[rows.Length, 3];
            for (int i = 0; i < rows.Length; i++)
            {
                data[i, 0] = "0";
                data[i, 1] = rows[i]["code"].ToString();
                data[i, 2] = rows[i]["name"].ToString();
                // Every saved field is scanned for each document field, so the cost grows with the
                // product of both counts.
                foreach (System.Data.DataRow row in dtDocFields.Rows)
                {
                    if (row["field"].ToString() == data[i, 1])
                        data[i, 0] = "1";
                }
            }
            return data;
        }

        public static List<KeyValuePair<string, string>> GetTextToSigning(string Server, string Database, string docCode, string[] links)
        {
            string links_values = "";
            for (int i = 0; i < links.Length; i++)
            {
                // Each link is converted to int before embedding, so a non-numeric link throws
                // FormatException before any SQL runs.
                links_values += String.Format("insert dbo.sys_link (rid,link) values(@RID,{0})\n", Convert.ToInt32(links[i]));
            }
            // The links are inserted under a fresh id inside one transaction, and the procedure
            // reads them through that id in SIGN mode.
            string getText = String.Format(@"begin tran
                    declare @RID uniqueidentifier
                    set @RID=newid()
                    {0}
                    exec dbo.SIGNGETTEXT @ObjCode ='{1}', @RID = @RID, @Mode = 'SIGN'
                  commit", links_values, docCode.Replace("'", "''"));
            System.Data.DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(Server, Database), getText);

            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            // The results are (link, text) pairs in the order the procedure returns them; no
            // tables or no rows give an empty list.
            if (ds.Tables.Count != 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (System.Data.DataRow row in ds.Tables[0].Rows)
                {
                    result.Add(new KeyValuePair<string, string>(row["link"].ToString(), row["text"].ToString()));
                }
            }
            return result;
        }

        public static string CleanSignatureText(string sign_result)
        {
            // Strips the HTML head and body wrapper so the fragment can be placed inside another
            // page. Replace is case-sensitive, so only these exact spellings are removed.
            sign_result = sign_result.Replace("<HTML><HEAD><META HTTP-EQUIV=CONTENT-TYPE CONTENT=\"TEXT/HTML; CHARSET=WINDOWS-1251\">", "");
            sign_result = sign_result.Replace("</HEAD><BODY>", "");
            sign_result = sign_result.Replace("</BODY></HTML>", "");
            // Renaming the BODY selector to _BODY keeps the fragment's style rule from matching
            // the host page's body element.
            sign_result = sign_result.Replace("BODY {", "_BODY {");
            return sign_result;
        }

        public static string SetSignature(string Server, string Database, string ObjCode, string[] links, string[] signs)
        {
            string sign_values = "";

            // links and signs are paired by index, so signs must have at least as many entries as
            // links.
            for (int i = 0; i < links.Length; i++)
            {
                sign_values += String.Format("insert #abc (link,[signature]) select {0}, '{1}'", Convert.ToInt32(links[i]), signs[i].Replace("'", "''"));
            }
            // The signatures go into a temporary table that the signing procedure reads, and the
            // table is dropped before the commit.
            string q = String.Format(@"begin tran
                    create table #abc (link int, [signature] text)" + sign_values + @"exec web_sign_DocsSign @cDocCode='{0}', @cTableLinks='#abc', @xmlLinks=null
                    drop table #abc
                commit", ObjCode.Replace("'", "''"));
            System.Data.DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(Server, Database), q);
            // Reads htmlcode from the first row of the first result set.
            return CleanSignatureText(ds.Tables[0].Rows[0]["htmlcode"].ToString());
        }

        internal static void SaveDocListProps(string fields, string docCode)
        {
            string[] fieldsSelected = fields.Split(',');
            string docCodeSql = (docCode ?? "").Replace("'", "''");
            // The saved selection is deleted before the inserts, so each call replaces the whole
            // set. An empty fields string splits into one empty entry, which is saved as a field.
            SqlCommon.ExecuteNonQuery(String.Format("delete from mcubDocFields where docCode='{0}'", docCodeSql));
            foreach (string f in fieldsSelected)
            {
                SqlCommon.ExecuteNonQuery(String.Format("insert into mcubDocFields(docCode,Field)values('{0}','{1}')", docCodeSql, f.Replace("'", "''")));
            }
        }
    }
}
