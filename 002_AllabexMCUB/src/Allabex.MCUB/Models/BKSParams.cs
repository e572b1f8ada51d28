using System;
using Allabex.MCUB;

namespace Allabex.MCUB.Models
{
    public class BKSParams
    {

		/// <summary>
		/// Возвращает строковый параметр
		/// </summary>
		public static string GetParam(string aObject, string objectField = "CHAR_VALUE")
		{
			return SqlCommon.GetSystemObjectPropertyValue(aObject, objectField);
		}

		/// <summary>
		/// Возвращает параметр OID
		/// </summary>
        public static string NASTR_EDS_OID()
        {
			return SqlCommon.GetSystemObjectPropertyValue("NASTR_EDS_OID", "CHAR_VALUE");
        }

		/// <summary>
		/// Возвращает целочисленый параметр NASTR_EDS_PRIVATE_KEY_VALIDITY
		/// </summary>
		public static int NASTR_EDS_PRIVATE_KEY_VALIDITY()
		{
			// The stored value comes back as text. A null converts to 0, and text that is not a
			// number throws FormatException.
			return Convert.ToInt32(SqlCommon.GetSystemObjectPropertyValue("NASTR_EDS_PRIVATE_KEY_VALIDITY", "INT_VALUE"));
		}
		/// <summary>
		/// Возвращает строковый параметр KEYID
		/// </summary>
		public static string NASTR_EDS_KEYID()
		{
			return SqlCommon.GetSystemObjectPropertyValue("NASTR_EDS_KEYID", "CHAR_VALUE");
		}
    }
}
