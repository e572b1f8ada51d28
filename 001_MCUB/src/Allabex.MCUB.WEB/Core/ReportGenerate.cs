/*
 * Builds an HTML report for the web interface and reuses an already rendered copy when one is on
 * disk. Generate makes a ModelForPrint from the template link, server, database and current date,
 * then fills either the report dataset or the document dataset. It then either turns the cached
 * file into a URL or calls GetTableReport, which runs Repmaker while an SQL connection is open.
 * Any failure comes back as text that starts with an asterisk and is passed straight to the
 * caller. When a mode is given, CreateFramesHtml writes a toolbar page and a frameset page, and
 * Generate returns the frameset URL with link, date and base query parameters.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Allabex.Core.Repmaker;
using Allabex.MCUB.Models;



namespace Allabex.MCUB.Core
{
	/// <summary>
	/// Класс для вызова генератора отчетов и вывода отчетов в для Веб- интерфейса mcub
	/// </summary>
	public static class ReportGenerate
	{
		/// <summary>
		/// Функция отображения отчета для Web-интерфейса
		/// </summary>
		/// <param name="link">Идентификатор шаблона для генерации</param>
		/// <param name="server">Сервер</param>
		/// <param name="database">База</param>
		/// <param name="refresh">Обновление</param>
		/// <param name="menuID">Идентификатор элемента меню</param>
		/// <param name="mode">Режим</param>
		/// <param name="docCode">Код документа</param>
		/// <returns>Готовый HTML файл с отчетом</returns>
		public static string Generate(string link, string server, string database, bool refresh, int menuID, string mode, string docCode)
		{
			#region инициализация переменных
			//текущее время для green cashe
			DateTime Date = Base.Time.Current;
			// The converted date is used twice: as the suffix of the report file name and as the
			// date query parameter appended at the end.
			string rep_date = CustomDateTime.ConvertToYMD(Date);

			string name = "report" + rep_date;
			string virtDir = PathProvider.MapVirtualRepGen(false, link);
			string phisDir = PathProvider.MapPhisicalRepGen(false, link);
			#endregion инициализация переменных

			ModelForPrint rm = new ModelForPrint(link, server, database, rep_date, name, virtDir, phisDir, mode, docCode);
			#region загрузка из кэша
			// A path the model already holds is checked first. Without one, the code checks where
			// the first generated sheet of this report would sit under the physical directory.
			string path = rm.PathToCashedFile;
			if (string.IsNullOrEmpty(path))
			{
				path = rm.PhisPath + "/" + rm.NameFile + ".files/Sheet_1_1.htm";
			}
			FileInfo fileinfo = new FileInfo(path);
			#endregion загрузка из кэша

			// Data is loaded whenever generation may follow: the file is missing, a refresh is
			// asked for, or there is no mode. A mode selects the report dataset; no mode selects
			// the document dataset. With no mode, data is reloaded even when the file exists.
			if (!fileinfo.Exists || refresh || string.IsNullOrEmpty(mode))
			{
				#region если запустили формирование еще рабочего оо или обновление из директного оо
				if (!string.IsNullOrEmpty(mode))
				{
					rm.FillReportDS();
				}
				else
				{
					rm.FillDocDS();
				}

				#endregion
			}
			// A refresh always regenerates. Otherwise an existing file is turned into a URL by
			// replacing the physical directory prefix with the virtual one and turning backslashes
			// into slashes. A missing file is generated.
			string reportStringFilepath = "";
			if (refresh)
			{
				reportStringFilepath = GetTableReport(rm);
			}
			else if (fileinfo.Exists)
			{
				//сам файл - в кэше есть, что-то рисуем	
				reportStringFilepath = path.Replace(phisDir, virtDir).Replace("\\", "/");
			}
			else
			{
				//нет в кэше, генерируем	
				reportStringFilepath = GetTableReport(rm);
			}

			#region вывод протокола и прочих ошибок
			// GetTableReport marks failures with a leading '*' followed by the protocol or error
			// text, so such strings go back to the caller unchanged.
			if (reportStringFilepath.StartsWith("*"))
			{
				return reportStringFilepath;
			}
			#endregion
			else
			{
				//успешная генерация
				if (!string.IsNullOrEmpty(mode))
				{
					#region создание фреймов
					/*тут основное окно и окно с кнопками*/
					// проверяем время модификации файла, берем его, если отчет был создан ранее.
					fileinfo = new FileInfo(path);
					// The toolbar shows today's date unless the sheet file exists. In that case it
					// shows the file's last write date, so a cached report shows when it was
					// really produced.
					string dateMod = DateTime.Now.ToShortDateString();
					if (fileinfo.Exists)
					{
						dateMod = fileinfo.LastWriteTime.ToShortDateString();
					}

					// The report path is converted to its virtual form once more before it becomes
					// the src of the report frame.
					string linkPath = CreateFramesHtml(reportStringFilepath.Replace(rm.PhisPath, rm.VirtPath).Replace("\\", "/"), dateMod, rm.LinkReport, menuID);
					#endregion создание фреймов

					// The frameset page's script reads link, date and base from this query string.
					// Single quotes are escaped with a backslash; the date part is left out only
					// if the converted date is null.
					return (linkPath + "?link=" + link + ((rep_date == null) ? "" : "&date=" + rep_date) + "&base=" + rm.Database).Replace("'", "\\'");
				}
				else
				{
					// Without a mode, the report path is returned directly and no frame pages are
					// written.
					return reportStringFilepath;
				}
			}
		}

		/// <summary>
		/// Функция генерации отчета
		/// </summary>
		/// <param name="rm">Данные для печати</param>
		/// <returns>Путь к сгенерированному отчету</returns>
		private static string GetTableReport(ModelForPrint rm)
		{
			// The connection is not used by name. It is opened around the generator run and
			// disposed once a result or error text has been returned.
			using (SqlCommon.NewSqlConnection(rm.Server, rm.Database))
			{
				// генератор отчетов
				Repmaker gen = new Repmaker();
				//Настройки генератора
				gen.Cach_settings.CacheDir = PathProvider.RepGenCashe();
				gen.Cach_settings.Enabled = true;
				gen.Cach_settings.SizeLimit = 0;
				Logger.Debug("Формат генерируемых отчётов - HTML.");
				gen.reportType = 4;

				gen.HTML_settings.DocumentTitle = rm.Title;
				gen.HTML_settings.FirstPageCheck = true;
				gen.HTML_settings.ScreenWidth = Base.Vars.ScrWidth;

				// Only for document printing (no mode): if the first row's ecp column holds a
				// string other than the "no signature" message, a half-transparent signature image
				// is placed at the start of the body. Reading Rows[0] needs the first table to
				// have at least one row.
				if (string.IsNullOrEmpty(rm.Mode) && rm.DS.Tables[0].Columns.Contains("ecp") && rm.DS.Tables[0].Rows[0]["ecp"] is string && !((string)rm.DS.Tables[0].Rows[0]["ecp"] == "Отсутствует подпись."))
				{
					gen.HTML_settings.Body_begin = string.Format(
					"&nbsp; <img class='noprint' id='edsImage' src='{0}content/images/eds.gif' style='position:absolute;filter:progid:DXImageTransform.Microsoft.Alpha(opacity=50);-moz-opacity: 0.5; -khtml-opacity: 0.5; opacity: 0.5; '/> ",
					Base.Vars.BaseAppPath);
				}
				// Overwriting lets a refresh replace the files produced earlier for the same name.
				gen.Core_settings.Overwrite_result = true;

				//Формирование отчета
				List<string> resultPath;
				try
				{
					// If the generator throws, the error and the generator protocol are logged,
					// and the protocol is returned with the '*' prefix that Generate checks for.
					resultPath = gen.ReportGenerate(rm.Template, rm.DS, rm.RepNastr, rm.PhisPath, rm.VirtPath, rm.TemplateName);
				}
				catch (Exception e)
				{
					Logger.Error(string.Format("Ошибка при вызове генератора отчетов.Физический путь:{0}; Виртуальный путь:{1}.", rm.PhisPath, rm.VirtPath), e);
					Logger.Error("Протокол:" + gen.protocol.ToString());

					return "*" + gen.protocol.ToString();
				}

				// More than one path means the output was split into several books. Only the first
				// book's virtual path is cached and returned, and the '#' check below is skipped
				// for it.
				if (resultPath.Count > 1)
				{
					Logger.Warn("Отчет содержит слишком много страниц, поэтому будет разбит на книги<br><table>");

					string path = resultPath[0].Replace(rm.PhisPath, rm.VirtPath).Replace('\\', '/');
					rm.PathToCashedFile = path;
					return path;
				}

				string spath = resultPath[0];

				//проверялка на ошибки
				if (spath.StartsWith("#"))
				{
					// A leading '#' marks a generator error code. Its message is logged and
					// returned with the '*' prefix.
					Logger.Error(gen.getErrorMessage(spath));
					return "*" + gen.getErrorMessage(spath);
				}

				// Example: C:\app\rep\x.htm, with PhisPath C:\app\rep and VirtPath /rep, becomes
				// /rep/x.htm. This path is also stored on the model as the cached path.
				string virtualpath = spath.Replace(rm.PhisPath, rm.VirtPath).Replace('\\', '/');
				rm.PathToCashedFile = virtualpath;
				return virtualpath;
			}
		}


		/// <summary>
		/// Тип валюты в русском формате
		/// </summary>
		/// <param name="type">Тип валюты в текстовом виде</param>
		/// <returns>Тип валюты на русском</returns>
		private static string TypeIzm(string type)
		{
			// Codes "1", "2" and "3" map to roubles, thousands of roubles and millions of roubles.
			// Any other value, including null, gives an empty string.
			string result = "";
			switch (type)
			{
				case "1":
					result = "руб.";
					break;					
				case "2":
					result = "тыс.руб.";
					break;
				case "3":
					result = "млн.руб.";
					break;
			}
			return result;
		}

		#region создание фреймов для отчетов
		/// <summary>
		/// Метод создания файлов с фреймовой структурой для отчетов
		/// </summary>
		private static string CreateFramesHtml(string filename, string date, string link, int meID)
		{
			// The toolbar page shows the generation date and a refresh link. The link sends the
			// parent window to the RefreshReport route with the menu element id. Doubled braces
			// become literal braces through string.Format.
			string text = string.Format(
@"<html>
<head>
<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />
</head>
<body style='margin:0'>
<script>

function refreshFrame()
{{
	parent.document.location='{0}ModuleElement/RefreshReport/{1}/';
}}
</script>
<style>
	A{{
		color:Black;
	}}
</style>
<br/><span name='lblDate' id='lblDate'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Отчет сформирован {2}&nbsp;|&nbsp;</span>
<a href='javascript:refreshFrame()'>Обновить</a></body></html>", Base.Vars.BaseAppPath, meID, date);

			string scrWidth = Base.Vars.ScrWidth.ToString();
			// Both pages are named from the report link (cr{link}_1.html and cr{link}_fs.html).
			// Each link therefore rewrites its own pair on every call, because the writers do not
			// append.
			FileInfo info = new FileInfo(
				PathProvider.MapPhisical("TEMP/CustomReport/cr") + link + "_1.html");
			StreamWriter sw = new StreamWriter(info.FullName, false, Encoding.UTF8);
			sw.Write(text);
			sw.Close();
			string btns_path = Base.Vars.BaseAppPath + "TEMP/CustomReport/cr" + link + "_1.html";

			// The frameset has a 50-pixel toolbar row above the report, and the viewport width
			// comes from the configured screen width. Its script replaces the initial variable
			// values with query-string values. queryParam keeps the last match and returns null
			// when a name is missing, and its split on '?' needs a query string in the URL.
			string fstext = 
			@"<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>
<html xmlns:v='urn:schemas-microsoft-com:vml' xmlns:x='urn:schemas-microsoft-com:office:excel'>
<head>
<meta http-equiv='Content-Type' content='text/html; charset=utf-8' />
<meta name='viewport' content='width=" + scrWidth + @"' />
<title>Отчет</title>
<script>
var date='11.22.33';
var link='2342342';
var base='sssss';

function queryParam(name,querystring)
{
	var result=null;
	var tmp1=querystring.split('?');
	var tmp2=tmp1[1].split('&');
	for(var i=0; i<tmp2.length; i++)
	{
		var tmp3=tmp2[i].split('=');
		if(tmp3[0]==name)
		{
			result=tmp3[1];
		}
	}
	return result;
}

date=queryParam('date',document.location.href);
link=queryParam('link',document.location.href);
base=queryParam('base',document.location.href);
</script>
</head>
<frameset rows='50,*' border='0' width='0' frameborder='no' framespacing='0' name='fset' id='fset'>
<frame src='" + btns_path + @"' name='frToolbar' id='frToolbar' marginwidth='0' marginheight='0'/>
<frame src='" + filename + @"' name='frReport' id='frReport' marginwidth='0' marginheight='0'/>
<noframes><p>This page uses frames, but your browser doesn't support them.</p></noframes>
</frameset>
</html>";
			info = new FileInfo(PathProvider.MapPhisical("TEMP/CustomReport/cr") + link + "_fs.html");
			sw = new StreamWriter(info.FullName, false, Encoding.UTF8);
			sw.Write(fstext);
			sw.Close();
			// The returned value is a URL under the application base path, not the physical file
			// written above.
			string path = Base.Vars.BaseAppPath + "TEMP/CustomReport/cr" + link + "_fs.html";

			return path;
		}
		#endregion создание фреймов для отчетов
	}
}
