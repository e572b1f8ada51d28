/*
 * Lazily loads the control panel row definitions from an XML file into one static table shared by
 * all callers, and looks up row names and codes in it. The lookups return the first matching row's
 * value, or an empty string when nothing matches; two of them also filter by the configured panel
 * type.
 */
using Allabex.MCUB.Core;
using System;
using System.Data;
using System.Linq;

namespace Allabex.MCUB.Core
{
    public class ControlPanelRowsManager
    {
        // таблица с укомплектованными данными
        // по свойствам общей ключевой показателем контрольной панели
        static DataTable dt;

        public static DataTable GetTable()
        {
            if (dt == null)
            {
                DataSet ds = new DataSet();
                ds.ReadXml(Base.Vars.BaseDir + @"Data\" + "ControlPanelRows.xml");
                // A file that yields more or fewer than one table leaves an empty table cached, so
                // the file is not read again for the life of the process.
                if (ds != null && ds.Tables.Count == 1)
                {
                    dt = ds.Tables[0];
                }
                else
                {
                    dt = new DataTable();
                }

            }
            return dt;
        }

        public static string GetNameByPartAndRow(int Part, int Row)
        {
            // Values are quoted in the filter, so panel type 0, Part 2 and Row 3 give CP='0' AND
            // Part='2' AND Row='3'.
            DataRow[] rows = GetTable().Select(String.Format("CP='{0}' AND Part='{1}' AND Row='{2}'", Base.Vars.ControlPanelType, Part, Row));
            if (rows.Length == 0)
                return "";

            // The as cast yields null rather than throwing when the Name cell is not a string,
            // such as DBNull.
            return rows[0]["Name"] as string;
        }

        public static string GetNameByCode(string Code)
        {
            System.Data.DataRow[] rows = GetTable().Select(String.Format("Code='{0}'", Code));
            if (rows.Length == 0)
                return "";

            return rows[0]["Name"] as string;
        }
        public static string GetFirstCode()
        {
            System.Data.DataRow[] rows = GetTable().Select(String.Format("CP='{0}'", Base.Vars.ControlPanelType));
            if (rows.Length == 0)
                return "";

            return rows[0]["Code"] as string;
        }
    }
}
