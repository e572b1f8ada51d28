/*
 * Builds row objects for a grid of report variants that navigator_manage returns for the user. The
 * rows can be filtered by a case-insensitive substring search on one column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Allabex.MCUB.Models
{
	public class Report
	{
		/// <summary>
		/// Возвращает список отчетов доступных пользователю
		/// </summary>
		public static List<Dictionary<string, object>> GetAllowedReports(string server, string database, string qtype, string query)
		{
			var list = new List<Dictionary<string, object>>();

			DataSet ds = SqlCommon.ExecuteDataSet(SqlCommon.getConnString(server, database), "exec [dbo].[navigator_manage] @cMode = 'get_squery_user_variant'");
			if (ds != null && ds.Tables.Count != 0)
			{
				foreach (DataRow r in ds.Tables[0].Rows)
				{
					// Only "Name", "VarName" and "Code" filter rows; for example, Code with "ab"
					// keeps a var_code of "XAB1". Any other qtype returns every row.
					switch (qtype)
					{
						case "Name":
							if (!r["sq_n"].ToString().ToLower().Contains(query.ToLower()))
								continue;
							break;
						case "VarName":
							if (!r["var_n"].ToString().ToLower().Contains(query.ToLower()))
								continue;
							break;
						case "Code":
							if (!r["var_code"].ToString().ToLower().Contains(query.ToLower()))
								continue;
							break;
					}

					var cellValues = new List<string>();
					cellValues.Add(r["var_code"].ToString());
					cellValues.Add(r["sq_n"].ToString());
					cellValues.Add(r["var_n"].ToString());

					// Each row becomes {id: var_code, cell: [var_code, sq_n, var_n]}, so var_code
					// appears both as the id and as the first cell.
					var item = new Dictionary<string, object>();
					item.Add("id", string.Format("{0}", r["var_code"]));
					item.Add("cell", cellValues);

					list.Add(item);
				}
			}

			return list;
		}
	}
}
