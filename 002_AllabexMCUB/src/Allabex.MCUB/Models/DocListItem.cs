using System;
using System.Collections.Generic;
using System.Web;
using System.Data;

namespace Allabex.MCUB.Models
{
    /// <summary>
    /// Класс для отображения в виде строк с полями из спсика документов считанного из БД
    /// (альтернатива ViewTable)
    /// </summary>
    public class DocListItem
    {
        private Dictionary<string, Object> m_data;
        private bool? m_eds = null;
        private bool? m_od = null;

        public Dictionary<string, Object> Data { get { return m_data; } }

        public bool? EDS { get { return m_eds; } }

        public bool? OD { get { return m_od; } }

        /// <summary>
        /// Создаёт экземпляр класса. Аргументы:
        ///     listViewFieldCodes: список кодов считываемых из БД полей из представления V_REPMAKER_DOCLIST
        ///         ("CREATE_DATE" и т.п.)
        ///     listViewFieldNames: список изменяемых имён столбцов, в которых будут отображаться данные из
        ///         полей считанных из представления V_REPMAKER_DOCLIST, с указанными в соответствующих 
        ///         позициях именами
        ///     dr: строка из представления, считанная из БД.
        /// </summary>
        public DocListItem(List<string> listViewFieldCodes, Dictionary<string, string> dictViewFieldNames,
            DataRow dr, bool eds, bool od)
        {
            m_data = new Dictionary<string, Object>();
            foreach (string s in listViewFieldCodes)
            {
                // Every code needs a key in dictViewFieldNames and a column in dr, or the indexer
                // throws. Two codes mapped to one name keep the later value.
                m_data[dictViewFieldNames[s]] = dr[s];
            }
            // The row must have a "link" column. A DBNull link becomes an empty string.
            m_data["link"] = dr["link"].ToString().Trim();

            // EDS and OD stay null when their flag is off, so "not requested" is kept apart from
            // false.
            if (eds)
            {
                m_eds = dr["ds_date"] != DBNull.Value;
            }

            if (od)
            {
                // The && check skips the cast for DBNull. The cast needs the column to hold a
                // boxed int.
                m_od = dr["COPY_IMAGE"] != DBNull.Value && ((int)dr["COPY_IMAGE"] != 0);
            }
        }
    }
}
