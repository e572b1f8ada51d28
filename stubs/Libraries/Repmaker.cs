// Заглушка генератора отчетов Allabex.Core.Repmaker (библиотека разработчика, недоступна).
// Не строит отчет по шаблону: выводит набор данных простой HTML-страницей
// <физический путь>/<REPORT_NAME>.files/Sheet_1_1.htm и возвращает ее путь.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Allabex.Core.Repmaker
{
	public class CacheSettings
	{
		public string CacheDir { get; set; }
		public bool Enabled { get; set; }
		public long SizeLimit { get; set; }
	}

	public class HtmlSettings
	{
		public string DocumentTitle { get; set; }
		public bool FirstPageCheck { get; set; }
		public int ScreenWidth { get; set; }
		public string Body_begin { get; set; }
	}

	public class CoreSettings
	{
		public bool Overwrite_result { get; set; }
	}

	public class Repmaker
	{
		public CacheSettings Cach_settings = new CacheSettings();
		public HtmlSettings HTML_settings = new HtmlSettings();
		public CoreSettings Core_settings = new CoreSettings();
		public int reportType;
		public StringBuilder protocol = new StringBuilder();

		public List<string> ReportGenerate(DataSet template, DataSet data, DataTable nastr, string phisPath, string virtPath, string templateName)
		{
			string name = "report";
			if (nastr != null)
				foreach (DataRow dr in nastr.Rows)
					if (string.Equals(dr[0] as string, "REPORT_NAME", StringComparison.OrdinalIgnoreCase))
						name = dr[1].ToString();
			string path = Path.Combine(phisPath, name + ".files", "Sheet_1_1.htm");
			if (File.Exists(path) && !Core_settings.Overwrite_result)
				return new List<string> { path };

			StringBuilder html = new StringBuilder();
			html.AppendFormat("<html><head><meta http-equiv='Content-Type' content='text/html; charset=utf-8' /><title>{0}</title></head><body>{1}<h3>{0}</h3>",
				Encode(HTML_settings.DocumentTitle), HTML_settings.Body_begin);
			if (data == null || data.Tables.Count == 0)
				html.Append("<p>Нет данных</p>");
			else
				foreach (DataTable table in data.Tables)
				{
					html.Append("<table border='1' cellspacing='0'><tr>");
					foreach (DataColumn col in table.Columns)
						html.AppendFormat("<th>{0}</th>", Encode(col.ColumnName));
					html.Append("</tr>");
					foreach (DataRow row in table.Rows)
					{
						html.Append("<tr>");
						foreach (object value in row.ItemArray)
							html.AppendFormat("<td>{0}</td>", Encode(Convert.ToString(value)));
						html.Append("</tr>");
					}
					html.Append("</table>");
				}
			html.Append("</body></html>");

			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, html.ToString(), Encoding.UTF8);
			protocol.AppendLine("Сформирован " + path);
			return new List<string> { path };
		}

		private static string Encode(string text)
		{
			return (text ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		public string getErrorMessage(string result)
		{
			return result.TrimStart('#');
		}
	}
}
