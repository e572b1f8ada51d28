/*
 * Builds the list of documents behind one budget indicator. The constructor loads indicator data,
 * finds the line whose key matches the given code, and passes that line's date and fields to
 * DocList. DocList runs a stored procedure chosen by Base.Vars.ControlPanelType and keeps only
 * rows whose exec column is not "0". It turns each kept row into a dictionary holding just the
 * columns getColumns selects for the line's Part and Row. The kept sums add up into sumTotal,
 * while sumInDoc and Title come straight from the indicator line, so the two totals can be
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using BaseReportTypes = System.Collections.Generic.KeyValuePair<System.DateTime, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, object>>>>;

namespace Allabex.MCUB.Models
{
    public class IndicatorItemization
    {
        public string Title { get; set; }

        public List<Dictionary<string, object>> Data { get; set; }
        /// <summary>
        /// Sum of SUM_CALC over the documents DocList kept; it stays 0 when no row passes the exec
        /// filter.
        /// </summary>
        public decimal sumTotal { get; set; }
        public decimal sumInDoc { get; set; }

        public IndicatorItemization(string Code)
        {
            //Получение данных по конкретному индикатору
            var indicators = new Indicators();
            // DataRead must succeed before Data is read; otherwise the request fails with an
            // HttpException.
            if (!indicators.DataRead())
                throw new HttpException("Данные не найдены");
            // Only the first entry of Data is used: its Key is the date passed to the procedure
            // and its Value is the list of indicator lines.
            var lastDateData = indicators.Data[0];
            var indicatorList = lastDateData.Value;
            // First throws if no line has this code; the matched dictionary must hold baccount,
            // bcorr, Part, Row, Value and Name.
            var indLine = indicatorList.Where(x => x.Key == Code).First().Value;
            Data = DocList(lastDateData.Key, indLine);
            // The cast needs Value to be boxed as a decimal.
            sumInDoc = (decimal)indLine["Value"];
            Title = (string)indLine["Name"];
        }

        //Возвращает список наименований возвращаемых колонок в зависимости от части бюджета
        private List<string> getColumns(int part, int row)
        {
            // The default is all eight columns, used for any part/row pair not matched below, for
            // example part 1 row 5 or part 3 row 1.
            var ret = new string[] { "Номер", "Дата", "Сумма", "Отправитель", "Счет отправителя", "Получатель", "Счет получателя", "Код дохода" };
            switch (part)
            {
                case 1:
                    {
                        switch (row)
                        {
                            case 1: case 2:
                                {
                                    ret = new string[] { "Дата", "Сумма", "Отправитель", "Код дохода" };
                                    break;
                                }
                            case 3: case 4:
                                {
                                    ret = new string[] { "Дата", "Сумма", "Отправитель", "Получатель" };
                                    break;
                                }
                        }
                        break;
                    }

                case 2:
                    {
                        ret = new string[] { "Дата", "Сумма", "Отправитель", "Счет отправителя"};
                        break;
                    }
                case 3:
                    {
                        switch (row)
                        {
                            case 3:
                                {
                                    ret = new string[] { "Дата", "Сумма", "Отправитель", "Получатель" };
                                    break;
                                }

                            case 2:
                                {
                                    ret = new string[] { "Дата", "Сумма", "Отправитель" };
                                    break;
                                }
                        }

                        break;
                    }
            }
            return ret.ToList();
        }

        public List<Dictionary<string, object>> DocList(DateTime date, Dictionary<string, object> indicatorLine)
        {
            string SQL="";
            // Both branches pass the same parameters, with the date as yyyyMMdd; only the
            // procedure differs, chosen by whether ControlPanelType is 0.
            if (Base.Vars.ControlPanelType==0)
                SQL = String.Format("EXECUTE D0512884_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0",
                    date.ToString("yyyyMMdd"), indicatorLine["baccount"], indicatorLine["bcorr"], indicatorLine["Part"], indicatorLine["Row"]);
            else
                SQL = String.Format("EXECUTE D0531775_SELECT_DOCS @dDate='{0}', @nBaccount={1}, @nBCorr={2}, @nPart={3}, @nRow={4}, @nLink=0",
                    date.ToString("yyyyMMdd"), indicatorLine["baccount"], indicatorLine["bcorr"], indicatorLine["Part"], indicatorLine["Row"]);


            var ret = new List<Dictionary<string, object>>();

            DataSet ds = SqlCommon.ExecuteDataSet(SQL);

            string corr1_name;
            // The sender and receiver name columns differ between result sets, so the code checks
            // for the *_n_ex columns and falls back to corr_sname and CORR3_SNAME.
            if (ds.Tables[0].Columns.Contains("corr1_n_ex"))
                corr1_name = "corr1_n_ex";
            else
                corr1_name = "corr_sname";

            string corr2_name;
            if (ds.Tables[0].Columns.Contains("corr2_n_ex"))
                corr2_name = "corr2_n_ex";
            else
                corr2_name = "CORR3_SNAME";

            // This order must match colValues below, because a name's position is the index of its
            // value.
            var columnsNames = new string[] { "Номер", "Дата", "Сумма", "Отправитель", "Счет отправителя", "Получатель", "Счет получателя", "Код дохода" }.ToList();

            var columnsForRequest = getColumns(Convert.ToInt32(indicatorLine["Part"]), Convert.ToInt32(indicatorLine["Row"]));

            decimal sumTotal = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Rows whose exec is "0" are skipped entirely and add nothing to sumTotal.
                if (dr["exec"].ToString() != "0")
                {
                    // A null DATE becomes an empty string; otherwise the first 10 characters of
                    // its string form are kept. SUM_CALC must be a decimal.
                    object[] colValues = new object[] { 
                        dr["NUMBER"], dr["DATE"] == DBNull.Value ? "" : dr["DATE"].ToString().Substring(0, 10), (decimal)dr["SUM_CALC"], 
                        dr[corr1_name], dr["CACCOUNT"], dr[corr2_name],dr["CACCOUNT3"], dr["cinc_list"]
                    };
                    sumTotal += (decimal)dr["SUM_CALC"];
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    int i = 0;
                    // Walks all eight names with a shared index, so each selected name picks up
                    // its aligned value; for example, part 2 keeps indexes 1 to 4 (date, sum,
                    // sender, sender account).
                    foreach (string name in columnsNames)
                    {
                        if (columnsForRequest.Contains(name))
                            row[name] = colValues[i];
                        i++;
                    }
                    ret.Add(row);
                    // Written for each kept row, so it ends as the full total, and it keeps its
                    // earlier value if no row is kept.
                    this.sumTotal = sumTotal;
                }
            }
            return ret;
        }
    }

}
