/*
 * Looks up control-panel indicator names and codes in a table that is read from an XML file under
 * the base directory and kept in a static field. Each lookup filters that cached table with a
 * DataTable filter expression and returns the first match, or an empty string when nothing
 * matches.
 */
using System.Data;
using System.Linq;

namespace Allabex.MCUB.Core
{
    public class ControlPanelRowsManager
    {
        public static DataTable GetTable()
        {
            // The XML is read only on the first call, and later calls reuse the same DataTable.
            if(dt==null)
            {
                DataSet cpRows = new DataSet();
                cpRows.ReadXml(Base.Vars.BaseDir + "Data/ControlPanelRows.xml");

                if (cpRows != null && cpRows.Tables.Count == 1)
                {
                    dt = cpRows.Tables[0];
                }
                else
                {
                    // When the file yields zero tables or several, a new table with no columns is
                    // cached instead.
                    dt = new DataTable();
                }
            }
            return dt;
        }

        private static DataTable dt;

        /// <summary>
        /// Возвращает имя показателя по его виртуальным координатам на панели.
        /// </summary>
        public static string GetNameByPartAndRow(int Part, int Row)
        {
            var rows = GetTable().Select(string.Format("CP='{0}' AND Part='{1}' AND Row='{2}'", 
                Base.Vars.ControlPanelType, Part, Row));

            if (rows.Length == 0)
            {
                return "";
            }

            return rows[0]["Name"] as string;
        }

        /// <summary>
        /// Возвращает имя показателя по его коду.
        /// </summary>
        public static string GetNameByCode(string Code)
        {
            var rows = GetTable().Select(string.Format("Code='{0}'", Code));

            if (rows.Length == 0)
            {
                return "";
            }

            return rows[0]["Name"] as string;
        }


        public static string GetFirstCode()
        {
            // "First" means the earliest row in file order for the current panel type.
            var rows = GetTable().Select(string.Format("CP='{0}'", Base.Vars.ControlPanelType));

            if (rows.Length == 0)
            {
                return "";
            }

            return rows[0]["Code"] as string;
        }
    }
}
