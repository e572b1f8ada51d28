/*
 * Holds the user's current date and period bounds, which are stored as eight-digit yyyyMMdd
 * strings in user object properties. Each getter rereads its setting on every access and
 * overwrites the matching field, so the returned value comes from storage rather than from the
 * field. SetDates orders and clamps the three dates and writes all of them back.
 */
using System;

namespace Allabex.MCUB.Core
{
    // Класс описывающий дату к которой привязывается список показателей на контрольной панели
    public class Time
    {
        private DateTime m_current = DateTime.MinValue;             // Значение настройки для текущей даты
        private DateTime m_begin = DateTime.MinValue;               // Начало периода для выбора любого диапазона дат
        private DateTime m_end = DateTime.MinValue;                 // Конец периода

        /// <summary>
        /// Получить текущую дату
        /// </summary>
        public DateTime Current
        {
            get 
            {
                // FromYMD parses exactly yyyyMMdd, so a null or malformed stored setting makes
                // this getter throw.
                m_current = FromYMD(SqlCommon.GetUserObjectPropertyValue("NASTR_RASH_DATE", "DATE_VALUE"));
                return m_current;
            }
        }

        /// <summary>
        /// Начало периода
        /// </summary>
        public DateTime Begin
        {
            get 
            {
                m_begin = FromYMD(SqlCommon.GetUserObjectPropertyValue("NASTR_BEGIN_DATE", "DATE_VALUE"));
                return m_begin;
            }
        }

        /// <summary>
        /// Конец периода
        /// </summary>
        public DateTime End
        {
            get 
            {
                m_end = FromYMD(SqlCommon.GetUserObjectPropertyValue("NASTR_END_DATE", "DATE_VALUE"));
                return m_end;
            }
        }

        public DateTime FromYMD(string date)
        {
            return DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        public bool SetDates(DateTime begin, DateTime end, DateTime current)
        {
            // Reversed bounds are swapped, so begin never follows end.
            if (begin > end)
            {
                var t = end;
                end = begin;
                begin = t;
            }
            // Clamps current into the range: a current date after end becomes end, and one before
            // begin becomes begin.
            if (current > end)
                current = end;
            if (current < begin)
                current = begin;
            m_begin = begin;
            m_end = end;
            m_current = current;
            // Only the date part is saved, as yyyyMMdd; the method returns true unless one of the
            // store calls throws.
            SqlCommon.SetObjectPropertyValue("NASTR_RASH_DATE", "DATE_VALUE", current.ToString("yyyyMMdd"));
            SqlCommon.SetObjectPropertyValue("NASTR_BEGIN_DATE", "DATE_VALUE", begin.ToString("yyyyMMdd"));
            SqlCommon.SetObjectPropertyValue("NASTR_END_DATE", "DATE_VALUE", end.ToString("yyyyMMdd"));
            return true;
        }
    }
}
