using Base;
using Allabex.MCUB.Core;
using System.Collections.Generic;
using System.Data;

namespace Allabex.MCUB.Models
{
    public class DocListItem
    {

        /// <summary>
        /// Имя поля=>Значение (выборка из базы)
        /// </summary>
        private Dictionary<string, object> m_data;
        public Dictionary<string, object> Data { get { return m_data; } }

        /// <summary>
        /// Есть ЭЦП
        /// </summary>
        private bool? m_eds = null;
        public bool? EDS { get { return m_eds; } }

        /// <summary>
        /// Открыт
        /// </summary>
        private bool? m_od = null;
        public bool? OD { get { return m_od; } }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dr">строка с данными</param>
        /// <param name="eds">true - нужно заполнить данные по подписям на фронтэнд, false - нет</param>
        public DocListItem(List<string> listViewFieldCodes, Dictionary<string, string> dictViewFieldNames, DataRow dr, bool eds, bool od)
        {
            m_data = new Dictionary<string, object>();
            foreach (string field in listViewFieldCodes)
            {
                // Keys are display names. Every code in listViewFieldCodes needs an entry in
                // dictViewFieldNames, and two codes mapped to one name overwrite each other.
                m_data[dictViewFieldNames[field]] = dr[field];
            }

            // в данные линк документа перетаскиваем
            m_data["link"] = dr["link"].ToString().Trim();

            // Состояние ЭЦП
            if (eds)
            {
                // Stays null when not requested; otherwise true only if ds_date holds a value.
                m_eds = dr["ds_date"] != System.DBNull.Value;
            }

            // Открыт/закрыт
            if (od)
            {
                // A missing COPY_IMAGE or zero counts as closed.
                m_od = dr["COPY_IMAGE"] != System.DBNull.Value && (int)dr["COPY_IMAGE"] != 0;
            }
        }
    }



}
