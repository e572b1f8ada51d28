// Заглушка конвертера шаблонов Allabex.CellConvert (библиотека разработчика, недоступна).
// Читает файл шаблона как текст: строка файла - строка таблицы, ячейки разделены табуляцией.
using System.Data;
using System.IO;

namespace Allabex.CellConvert
{
	public class CellConvert
	{
		public int ErrorsCount { get; private set; }
		public string Errors { get; private set; }

		public DataSet ConvertToDataSet(string fileName, bool firstSheetOnly)
		{
			if (!File.Exists(fileName))
			{
				ErrorsCount++;
				Errors += "Файл шаблона не найден: " + fileName + "; ";
				return null;
			}
			DataTable table = new DataTable("Sheet1");
			foreach (string line in File.ReadAllLines(fileName))
			{
				string[] cells = line.Split('\t');
				while (table.Columns.Count < cells.Length)
					table.Columns.Add("C" + (table.Columns.Count + 1));
				table.Rows.Add(cells);
			}
			DataSet ds = new DataSet();
			ds.Tables.Add(table);
			return ds;
		}
	}
}
