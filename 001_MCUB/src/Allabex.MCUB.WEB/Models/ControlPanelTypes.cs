/*
 * Defines the chart kinds, period choices and named label-value tables that the control panel
 * diagram code works with.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

using Allabex.MCUB.Core;

namespace Allabex.MCUB.Models
{
    public enum DiagramCPTypes {
        Bar,
        Line
    }
    public enum DiagramCPPeriods {
        D7 = 0,
        M1 = 1,
        M2 = 2,
        M3 = 3,
        M6 = 6,
        M12 = 12
    }
    public struct DiagramTable {
        public string TableName;
        public List<KeyValuePair<string, double>> TableData;
    }
}
