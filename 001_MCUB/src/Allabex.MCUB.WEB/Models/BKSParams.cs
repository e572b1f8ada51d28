/*
 * Static shortcuts that read system object properties; GetParam defaults to the CHAR_VALUE field,
 * and the named helpers set both the object code and the field.
 */
using Allabex.MCUB.Core;
using System;

namespace Allabex.MCUB.Models
{
    public class BKSParams
    {
        public static string GetParam(string aObject, string objectField="CHAR_VALUE")
        {
            return SqlCommon.GetSystemObjectPropertyValue(aObject, objectField);
        }

        public static string NASTR_EDS_OID()
        {
            return SqlCommon.GetSystemObjectPropertyValue("NASTR_EDS_OID", "CHAR_VALUE");
        }

        public static int NASTR_EDS_PRIVATE_KEY_VALIDITY()
        {
            // Convert.ToInt32 turns a null value into 0 and throws FormatException on non-numeric
            // text.
            return Convert.ToInt32(SqlCommon.GetSystemObjectPropertyValue("NASTR_EDS_PRIVATE_KEY_VALIDITY", "INT_VALUE"));
        }

        public static string NASTR_EDS_KEYID()
        {
            return SqlCommon.GetSystemObjectPropertyValue("NASTR_EDS_KEYID", "CHAR_VALUE");
        }
    }
}
