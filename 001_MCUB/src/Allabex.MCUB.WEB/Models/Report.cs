/*
 * Lists the query variants available to the user in the given database as grid rows. Each row is a
 * dictionary with an id holding the variant code and a cell list holding the code and the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Allabex.MCUB.Models
{
	public class Report
	{
		public static List<Dictionary<string, object>> GetAllowedReports(string server, string database, string qtype, string query)
		{
			List<Dictionary<string, object>> retObj = new List<Dictionary<string, object>>();
			DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(server, database), @"exec [dbo].[navigator_manage] @cMode = 'get_squery_user_variant'");
			if (ds != null && ds.Tables.Count!=0)
			{
				
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// A null qtype keeps every row. "Name" or "Code" keeps only rows whose name or
					// code contains the query text, and any other qtype filters nothing.
					if (qtype != null)
					{
						switch (qtype)
						{
							case "Name":
								if (!dr["sq_n"].ToString().Contains(query)) { continue; }
								break;
							case "Code":
								if (!dr["var_code"].ToString().Contains(query)) { continue; }
								break;
						}
					}
					List<string> str = new List<string>();
					str.Add(dr["var_code"].ToString());
					str.Add(dr["sq_n"].ToString());
					Dictionary<string, object> dict = new Dictionary<string, object>();
					dict.Add("id", string.Format("{0}", dr["var_code"]));
					dict.Add("cell", str);
					retObj.Add(dict);
				}
			}
			return retObj;
		}
	}
}
