/*
 * Holds results from ExecuteDataSetByDataReader: tables in Data, per-column SQL types in
 * FieldTypes, char sizes in FieldSizes, all created empty.
 */
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.MCUB
{
    public class DataSetInfo
    {
        public DataSet Data;
        public Hashtable FieldTypes;
        public Hashtable FieldSizes;

        public DataSetInfo()
        {
            Data = new DataSet();
            FieldTypes = new Hashtable();
            FieldSizes = new Hashtable();
        }
    }
}
