/*
 * Path helpers and date-string conversions. PathProvider builds folders under the base directory
 * and creates each one on demand, logging and rethrowing if creation fails. The physical variants
 * return disk paths, and the virtual ones return application-relative URLs for the same TEMP tree.
 * CustomDateTime converts between compact and dotted year-month-day and day-month-year strings. It
 * returns an empty string when the input shape or the requested source format does not match.
 */
namespace Allabex.MCUB.Core
{
	using System;
	using System.IO;
	using System.Xml.Serialization;

	public class PathProvider
	{
		public static string RepGenCashe()
		{
			// MapPhisical("TEMP") already ends in TEMP, so the cache folder is BaseDir +
			// "TEMP\TEMP\RepGenCashe".
			string path = string.Format("{0}\\TEMP\\RepGenCashe", MapPhisical("TEMP"));
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception e)
			{
				Logger.Error("Ошибка создания временной папки (...RepGenCashe...).", e);
				throw;
			}
			return path;
		}

		/// <summary>
		/// Сервер
		/// </summary>
		/// <param name="subFolder"></param>
		/// <returns></returns>
		public static string MapCommonPhisical(string subFolder)
		{
			string path = string.Format("{0}\\{1}", MapPhisical("TEMP"), subFolder);
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception e)
			{
				Logger.Error("Ошибка создания временного каталога.", e);
				throw;
			}
			return path;
		}

		/// <summary>
		/// Клиент
		/// </summary>
		/// <param name="subFolder"></param>
		/// <returns></returns>
		public static string MapCommonVirtual(string subFolder)
		{
			string path = string.Format("{0}\\{1}", MapPhisical("TEMP"), subFolder);
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception e)
			{
				Logger.Error("Ошибка создания временного каталога.", e);
				throw;
			}
			// The folder is created on disk under the physical TEMP path, but the value returned
			// is the URL form BaseAppPath + "TEMP/" + subFolder.
			return string.Format("{0}{1}", Base.Vars.BaseAppPath + "TEMP/", subFolder);
		}
		/// <summary>
		/// Клиент
		/// </summary>
		/// <param name="Excel"></param>
		/// <param name="link"></param>
		/// <returns></returns>
		public static string MapVirtualRepGen(bool Excel, string link)
		{
			string Format = "";
			if (Excel) { Format = "Excel/"; }
			if (!string.IsNullOrEmpty(link)) { Format += link; }
			// Example: Excel true with link "abc" gives BaseAppPath + "TEMP/Report/Excel/abc";
			// with neither set it gives BaseAppPath + "TEMP/Report/".
			string VirtualPath = string.Format("TEMP/Report/{0}", Format);
			VirtualPath = Base.Vars.BaseAppPath + VirtualPath;
			
			return VirtualPath;
		}
		/// <summary>
		/// Сервер
		/// </summary>
		/// <param name="Excel"></param>
		/// <param name="link"></param>
		/// <returns></returns>
		public static string MapPhisicalRepGen(bool Excel, string link)
		{
			string Format = "";
			if (Excel) { Format = "Excel\\"; }
			if (!string.IsNullOrEmpty(link)) { Format += link; }
			string Path = MapPhisical(string.Format("TEMP\\Report\\{0}", Format));
			try
			{
				if (!Directory.Exists(Path))
				{
					Directory.CreateDirectory(Path);
				}
			}
			catch (Exception e)
			{
				Logger.Error("Ошибка создания временного каталога.", e);
				throw;
			}
			return Path;
		}

		public static string MapPhisical(string subFolder) 
		{
			// BaseDir is joined with no separator, so it must end with a path separator for the
			// result to be a child folder.
			string path = string.Format("{0}{1}", Base.Vars.BaseDir, subFolder);
			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
			}
			catch (Exception e)
			{
				Logger.Error("Ошибка создания каталога.", e);
				throw;
			}
			return path;
		}
	}

	[Serializable]
	public class CustomDateTime
	{
		/// <summary>
		/// String layouts: YMD is YYYYMMDD, DMY is DDMMYYYY, DMYP is DD.MM.YYYY and YMDP is
		/// YYYY.MM.DD.
		/// </summary>
		public enum DF { YMD = 0, DMY, DMYP, YMDP }
		// YYYYMMDD
		public static string ConvertToDMY(string date, DF df)
		{
			// Any source format not handled below, including DMYP, yields an empty string.
			if (df == DF.DMY) { return date; }
			else if (df == DF.YMD)
			{
				if (date.Length != 8) { return ""; }
				string yy = date.Substring(0, 4);
				string mm = date.Substring(4, 2);
				string dd = date.Substring(6, 2);
				return string.Format("{0}{1}{2}", dd, mm, yy);
			}
			else if (df == DF.YMDP)
			{
				// Requires exactly YYYY.MM.DD: length 10, with the first dot at index 4 and the
				// last at index 7; "2006.10.16" becomes "16102006".
				if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7) { return ""; }
				string[] arr = date.Split('.');
				return string.Format("{0}{1}{2}", arr[2], arr[1], arr[0]);
			}
			return "";
		}

		// YYYYMMDD
		public static string ConvertToDMYP(string date, DF df)
		{
			if (df == DF.DMYP) { return date; }
			else if (df == DF.YMD)
			{
				if (date.Length != 8) { return ""; }
				string yy = date.Substring(0, 4);
				string mm = date.Substring(4, 2);
				string dd = date.Substring(6, 2);
				return string.Format("{0}.{1}.{2}", dd, mm, yy);
			}
			else if (df == DF.YMDP)
			{
				if (date.Length != 10 || date.IndexOf('.') != 4 || date.LastIndexOf('.') != 7) { return ""; }
				string[] arr = date.Split('.');
				return string.Format("{0}.{1}.{2}", arr[2], arr[1], arr[0]);
			}
			return "";
		}


		/// <summary>
		/// Конвертация из(YYYYMMDD,DD.MM.YYYY,YYYY.MM.DD) в DateTime
		/// </summary>
		/// <param name="date"></param>
		/// <param name="df"></param>
		/// <returns></returns>
		public static DateTime ConvertToDateTime(string date, DF df)
		{
			string newDate = ConvertToDMYP(date, df);
			// An unconvertible input yields a DateTime of zero ticks instead of an exception;
			// Convert.ToDateTime parses the dotted string using the current culture.
			if (string.IsNullOrEmpty(newDate)) { return new DateTime(0); }
			return Convert.ToDateTime(newDate);
		}

		/// <summary>
		/// DateTime -> DD.MM.YYYY
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string ConvertToDMY(DateTime dt)
		{
			// The output follows the current culture's short date pattern, so it is DD.MM.YYYY
			// only under such a culture.
			return dt.ToShortDateString();
		}

		/// <summary>
		/// DateTime -> DD.MM.YYYY
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string ConvertToDMYP(DateTime dt)
		{
			// Day and month are not zero-padded: 5 March 2006 gives "5.3.2006".
			return string.Format("{0}.{1}.{2}", dt.Day, dt.Month, dt.Year);
		}

		/// <summary>
		/// DateTime -> YYYYMMDD
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		public static string ConvertToYMD(DateTime dt)
		{
			// Month and day are padded to two digits: 5 March 2006 gives "20060305".
			return string.Format("{0}{1}{2}",
				dt.Year,
				dt.Month > 9 ? dt.Month.ToString() : "0" + dt.Month,
				dt.Day > 9 ? dt.Day.ToString() : "0" + dt.Day
				);
		}

		/// <summary>
		/// Конвертация из(YYYYMMDD, DDMMYYYY, DD.MM.YYYY, DD.MM.YY) в YYYYMMDD
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string ConvertToYMD(string date, DF df)
		{
			if (df==DF.YMD) { return date;}
			else if(df == DF.DMY)
			{
				if (date.Length != 8) { return ""; }
				string dd = date.Substring(0, 2);
				string mm = date.Substring(2, 2);
				string yy = date.Substring(4, 4);
				return string.Format("{0}{1}{2}", yy, mm, dd);
			}
			else if (df == DF.DMYP)
			{
				// Accepts DD.MM.YYYY or DD.MM.YY; a two-digit year is read as 20YY, so "16.10.06"
				// becomes "20061016".
				if ((date.Length != 8 && date.Length != 10 )|| date.IndexOf('.') != 2 || date.LastIndexOf('.') != 5) { return ""; }
				string dd= date.Substring(0, 2);
				string mm = date.Substring(3, 2);
				string yy = date.Length == 10 ? date.Substring(6, 4) : "20" + date.Substring(6, 2);
				return string.Format("{0}{1}{2}" , yy, mm, dd);
			}
			return "";
		}

		/// <summary>
		/// Конвертация из(YYYYMMDD, DDMMYYYY, DD.MM.YYYY, DD.MM.YY) в (YYYY.MM.DD)
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public static string ConvertToYMDP(string date, DF df)
		{
			string ret = ConvertToYMD(date,df);
			// Only an eight-character result gets dots, so an empty result from a rejected input
			// passes through unchanged.
			if(ret.Length == 8) { ret = ret.Substring(0, 4) + "." + ret.Substring(4, 2) + "." + ret.Substring(6); }
			return ret;
		}
	}

}
