using System;

namespace Allabex.MCUB.Core
{
    /// <summary>
    /// Converts between the four string layouts named by DF. Input that does not match the expected
    /// length or dot positions yields "" instead of an exception.
    /// </summary>
    [Serializable()]
    public class CustomDateTime
    {
        /// <summary>
        /// Возвращает имеющуюся Дату в формате ДДММГГГГ
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToDMY(string date, DF df)
        {
            //Получили уже в нужном формате, значит возвращаем как есть
            if (df == DF.DMY)
                return date;
            //Пришла дата в формате ГГГГММДД
            if (df == DF.YMD)
            {
                // Only the length is checked, not the digits. Parts are cut by position, so
                // "AAAABBCC" becomes "CCBBAAAA".
                if (date.Length != 8) return "";
                string Y = date.Substring(0, 4);
                string M = date.Substring(4, 2);
                string D = date.Substring(6, 2);
                return string.Format("{0}{1}{2}", D, M, Y);
            }
            if (df == DF.YMDP)
            {
                // Requires dots exactly at indexes 4 and 7. Split then yields year, month and day
                // in that order.
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7) return "";
                string[] dt = date.Split('.');
                return string.Format("{0}{1}{2}", dt[2], dt[1], dt[0]);
            }
            //Пришла дата в формате ДД.ММ.ГГГГ
            if (df == DF.DMYP)
                return ConvertToDMY(ConvertToYMD(date, df), DF.YMD);
            return "";
        }
        /// <summary>
        /// Возвращает имеющуюся Дату в формате ДД.ММ.ГГГГ
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToDMYP(string date, DF df)
        {
            //Получили уже в нужном формате, значит возвращаем как есть
            if (df == DF.DMYP)
                return date;
            //Пришла дата в формате ГГГГММДД
            if (df == DF.YMD)
            {
                if (date.Length != 8) return "";
                string Y = date.Substring(0, 4);
                string M = date.Substring(4, 2);
                string D = date.Substring(6, 2);
                return string.Format("{0}.{1}.{2}", D, M, Y);
            }
            if (df == DF.YMDP)
            {
                if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7) return "";
                string[] dt = date.Split('.');
                return string.Format("{0}.{1}.{2}", dt[2], dt[1], dt[0]);
            }
            //Пришла дата в формате ДДММГГГГ
            if (df == DF.DMY)
                return ConvertToDMYP(ConvertToYMD(date, df), DF.YMD);
            return "";
        }

        /// <summary>
        /// Конвертирует данные в дату
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static DateTime ConvertToDateTime(string date, DF df)
        {
            string sdt = ConvertToDMYP(date, df);
            // Input that cannot be converted gives DateTime(0), i.e. DateTime.MinValue.
            // Convert.ToDateTime parses with the current culture and throws on impossible values
            // such as month 13.
            if (string.IsNullOrEmpty(sdt)) return new DateTime(0);
            return Convert.ToDateTime(sdt);
        }

        #region Возвращает Дату на основе системной даты

        /// <summary>
        /// Возвращает Дату в формате ДД.ММ.ГГГГ
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ConvertToDMY(DateTime dt)
        {
            // The output is the current culture's short date pattern, so its layout depends on the
            // server culture.
            return dt.ToShortDateString();
        }

        /// <summary>
        /// Возвращает Дату в формате ДД.ММ.ГГГГ
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ConvertToDMYP(DateTime dt)
        {
            // Day and month are padded to two digits. The year is not padded, so years below 1000
            // give fewer than four digits.
            return string.Format("{0:00}.{1:00}.{2}", dt.Day, dt.Month, dt.Year);
        }

        /// <summary>
        /// Возвращает Дату в формате ГГГГММДД
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string ConvertToYMD(DateTime dt)
        {
            // Month and day are padded by hand; the year is left unpadded.
            return string.
            Format("{0}{1}{2}", dt.Year
                , dt.Month > 9 ? dt.Month.ToString() : "0" + dt.Month
                , dt.Day > 9 ? dt.Day.ToString() : "0" + dt.Day
            );
        }
        /// <summary>
        /// Возвращает Дату в формате ГГГГММДД
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToYMD(string date, DF df)
        {
            if (df == DF.YMD)
                return date;
            if (df == DF.DMY)
            {
                if (date.Length != 8) return "";
                string D = date.Substring(0, 2);
                string M = date.Substring(2, 2);
                string Y = date.Substring(4, 4);
                return string.Format("{0}{1}{2}", Y, M, D);
            }
            if (df == DF.DMYP)
            {
                // Accepts dd.MM.yyyy or dd.MM.yy. A two-digit year always gets the prefix "20", so
                // "xx.xx.99" is read as year 2099.
                if ((date.Length != 8 && date.Length != 10) || date.IndexOf('.') != 2 || date.LastIndexOf('.') != 5) return "";
                string D = date.Substring(0, 2);
                string M = date.Substring(3, 2);
                string Y = date.Length == 10 ? date.Substring(6, 4) : "20" + date.Substring(6, 2);
                return string.Format("{0}{1}{2}", Y, M, D);
            }
            return "";
        }
        /// <summary>
        /// Возвращает Дату в формате ГГГГ.ММ.ДД
        /// </summary>
        /// <param name="date"></param>
        /// <param name="df"></param>
        /// <returns></returns>
        public static string ConvertToYMDP(string date, DF df)
        {
            string result = ConvertToYMD(date, df);
            // Dots are inserted only when the result is 8 characters long; an empty result stays
            // empty.
            if (result.Length == 8) result = result.Substring(0, 4) + '.' + result.Substring(4, 2) + '.' + result.Substring(6);
            return result;
        }
        #endregion

        #region Enum DF
        /// <summary>
        /// As the parsing code uses them: YMD is yyyyMMdd, DMY is ddMMyyyy, DMYP is dd.MM.yyyy and
        /// YMDP is yyyy.MM.dd.
        /// </summary>
        public enum DF { YMD, DMY, DMYP, YMDP }
        #endregion
    }
}
