/*
 * Builds a one-series Diagram for a module element by running the stored procedure named in the
 * element's settings. StringParams parses the element's Value into keys. The procedure's first
 * result table holds chart settings as fieldName/fieldValue rows, and its second holds the
 * label/value points.
 */
using Allabex.MCUB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Text.RegularExpressions;

namespace Allabex.MCUB.Models
{
    public class DWH
    {
        public Diagram GetDiagram(ModuleElement moduleElement)
        {
            string connString = SqlCommon.getConnString(moduleElement.Server, moduleElement.Database);
            var sp = new StringParams(moduleElement.Value);
            string spName = sp.dict["sp"];
            // The name is pasted into the command text as is, so only word characters, dots and
            // square brackets may pass.
            if (!Regex.IsMatch(spName, @"^[\w\.\[\]]+$"))
                throw new Exception("Некорректное имя хранимой процедуры");
            string cmdText = String.Format("EXECUTE {0} @p_date='{1}'", spName, Base.Time.Current.ToString("yyyyMMdd"));
            var dataSet = SqlCommon.ExecuteDataSet(connString, cmdText);
            if (dataSet.Tables.Count != 2)
                throw new Exception("Хранимка вернула некорректные данные");
            var pTable = dataSet.Tables[0];
            var dataTable = dataSet.Tables[1];
            var delimiters = new string[] { "@#$" };
            // Each setting is the fieldValue of the first row with a matching fieldName. First
            // throws if a row is absent, so name_chart, type_chart, x, y, x_title and y_title are
            // all required.
            string title = pTable.AsEnumerable().Where(row => (string)row["fieldName"] == "name_chart").First()["fieldValue"] as string;
            string chartType = pTable.AsEnumerable().Where(row => (string)row["fieldName"] == "type_chart").First()["fieldValue"] as string;

            string xAxisField = pTable.AsEnumerable().Where(row => (string)row["fieldName"] == "x").First()["fieldValue"] as string;
            string yAxisField = pTable.AsEnumerable().Where(row => (string)row["fieldName"] == "y").First()["fieldValue"] as string;

            string xAxisTitle = pTable.AsEnumerable().Where(row => (string)row["fieldName"] == "x_title").First()["fieldValue"] as string;
            string yAxisTitle = pTable.AsEnumerable().Where(row => (string)row["fieldName"] == "y_title").First()["fieldValue"] as string;

            // Only the text before the first "@#$" is kept, so "amount@#$tax" gives "amount". An
            // empty value leaves no element, and the index throws.
            yAxisField = yAxisField.Split(delimiters, StringSplitOptions.RemoveEmptyEntries)[0];
            yAxisTitle = yAxisTitle.Split(delimiters, StringSplitOptions.RemoveEmptyEntries)[0];

            var resDiagram = new Diagram();
            resDiagram.Title = title;
            // The indexer throws if the element's Value lacks the color or xAxis-labels-y keys.
            resDiagram.ColumnColor = sp.dict["color"];
            resDiagram.AxisYoffset = sp.dict["xAxis-labels-y"];
            resDiagram.ContainerName = "me_" + moduleElement.Id;
            resDiagram.AxisXTitle = xAxisTitle;
            resDiagram.AxisYTitle = yAxisTitle;
            var table = new DiagramTable();
            table.TableData = new List<KeyValuePair<string, double>>();
            foreach (DataRow row in dataTable.Rows)
            {
                // Column 0 becomes the label, or null if it is not a string. Column 1 is unboxed
                // as double, which throws for other numeric types.
                table.TableData.Add(
                    new KeyValuePair<string,double>(row[0] as string,(double)row[1])
                    );
            }
            resDiagram.Data.Add(table);

            return resDiagram;
        }
    }
}
