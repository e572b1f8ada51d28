/*
 * Breakdown of one indicator into the documents behind it. The constructor reads the indicator
 * data and takes the first date entry. It then finds the line whose key equals the given code and
 * fills Title, sumInDoc and Data from that line. DocList runs one of two stored procedures, chosen
 * by the control panel type, and keeps only rows whose exec flag is not "0". It projects each kept
 * row into a dictionary holding only the columns getColumns allows for the line's part and row,
 * while sumTotal accumulates their sums.
 */
namespace Allabex.MCUB.Models
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	public class IndicatorItemization
	{
		public string Title { get; set; }
		public List<Dictionary<string, object>> Data { get; set; }
		public Decimal sumTotal { get; set; }
		public Decimal sumInDoc { get; set; }

		public IndicatorItemization(string Code)
		{
			Indicators vData = new Indicators();
			if (!vData.DataRead()) { throw new System.Web.HttpException("Данные не найдены"); }
			var line = vData.Data[0];
			// First throws when no line carries the code, so an unknown code fails with an
			// InvalidOperationException.
			var indicatorLine = line.Value.Where(x => x.Key == Code).First().Value;
			this.Data = DocList(line.Key, indicatorLine);
			this.sumInDoc = (decimal)indicatorLine["Value"];
			this.Title = (string)indicatorLine["Name"];
		}
		private List<string> getColumns(int part, int row)
		{
			string[] columns = { "Номер", "Дата", "Сумма", "Отправитель", "Счет отправителя", "Получатель", "Счет получателя" };
			// Parts 1 and 2 narrow the columns, and part 3 narrows them only for rows 2 and 3; any
			// other part or row keeps all seven columns.
			switch (part)
			{
				case 1:
					columns = new string[] { "Дата", "Сумма", "Отправитель" };
					break;
				case 2:
					columns = new string[] { "Дата", "Сумма", "Отправитель", "Счет отправителя" };
					break;
				case 3:
					switch (row)
					{
						case 1:
						case 4:
							break;
						case 2:
							columns = new string[] { "Дата", "Сумма", "Отправитель" };
							break;
						case 3:
							columns = new string[] { "Дата", "Сумма", "Отправитель", "Получатель" };
							break;
					}
					break;
			}
			return columns.ToList<string>();
		}
		public List<Dictionary<string, object>> DocList(DateTime date, Dictionary<string, object> indicatorLine)
		{
			string spName;
			if (Base.Vars.ControlPanelType == 0)
			{
				spName = string.Format("EXECUTE D0512884_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0", date.ToString("yyyyMMdd"), indicatorLine["baccount"], indicatorLine["bcorr"], indicatorLine["Part"], indicatorLine["Row"]);
			}
			else
			{
				spName = string.Format("EXECUTE D0531775_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0", date.ToString("yyyyMMdd"), indicatorLine["baccount"], indicatorLine["bcorr"], indicatorLine["Part"], indicatorLine["Row"]);
			}

			List<Dictionary<string, object>> retObj = new List<Dictionary<string, object>>();
			DataSet ds = SqlCommon.ExecuteDataSet(spName);
			string corrName;
			// The sender name comes from corr1_n_ex when the result has that column, and from
			// corr_sname otherwise.
			if (ds.Tables[0].Columns.Contains("corr1_n_ex"))
			{
				corrName = "corr1_n_ex";
			}
			else
			{
				corrName = "corr_sname";
			}
			List<string> allColumns = new string[] { "Номер", "Дата", "Сумма", "Отправитель", "Счет отправителя", "Получатель", "Счет получателя" }.ToList<string>();
			List<string> columns = getColumns(Convert.ToInt32(indicatorLine["Part"]), Convert.ToInt32(indicatorLine["Row"]));
			decimal tmpSumm = 0;
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				if (dr["exec"].ToString() != "0")
				{
					// Values are in the same order as allColumns, so index i pairs each column
					// title with its value.
					object[] arr = {   dr["NUMBER"], 
									   (dr["DATE"]==DBNull.Value ? "" : dr["DATE"].ToString().Substring(0,10)), 
									   (decimal)dr["SUM_CALC"], 
									   dr[corrName], 
									   dr["CACCOUNT"], 
									   dr["CORR3_SNAME"], 
									   dr["CACCOUNT3"]
							   };
					tmpSumm = tmpSumm + (decimal)dr["SUM_CALC"];
					Dictionary<string, object> dict = new Dictionary<string, object>();
					int i = 0;
					foreach (string f in allColumns)
					{
						if (columns.Contains(f))
						{
							dict[f] = arr[i];
						}
						i++;
					}
					retObj.Add(dict);
					// sumTotal is assigned only inside this branch, so with no qualifying rows it
					// is left unchanged.
					this.sumTotal = tmpSumm;
				}
			}
			return retObj;
		}
	}
}
