/*
 * Collects per-request settings for the web application: the public base URL, virtual and physical
 * root paths, an iPhone flag, the SQL connection string, the report folder, screen size from
 * cookies and parameters read through Base.GetParam. The constructor reads HttpContext.Current, so
 * an instance can only be built while a request is being served. The connection string reads
 * Base.Vars.User, not the fields of this instance.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using Allabex.MCUB.Models;

namespace Allabex.MCUB.Core
{
	public class VarsClass
	{
		public string ConnectionString
		{
			get
			{
				// Built anew on each read from Base.Vars.User, using SQL authentication with its
				// name and password, pooling off, a 5-second connect timeout, a 600-second
				// load-balance timeout and application name MCUB.
				SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
				csb.DataSource = Base.Vars.User.SqlServer;
				csb.InitialCatalog = Base.Vars.User.DataBase;
				csb.UserID = Base.Vars.User.Name;
				csb.Password = Base.Vars.User.Password;
				csb.Pooling = false;
				csb.ConnectTimeout = 5;
				csb.ApplicationName = "MCUB";
				csb.LoadBalanceTimeout = 600;
				csb.IntegratedSecurity = false;
				return csb.ConnectionString;
			}
		}

		private UserID userID = null;
		/// <summary>
		/// Never returns null: when the field is empty or was set to null, a new UserID is created
		/// on read.
		/// </summary>
		public UserID User
		{
			get
			{
				if (userID == null)
					userID = new UserID();
				return userID;
			}
			set
			{
				userID = value;
			}
		}
		/// <summary>
		/// The reportdir app setting wins; when it is empty the folder is BaseDir plus Report, and
		/// null comes back only when AppSettings itself is null.
		/// </summary>
		public string ReportDir
		{
			get
			{
				if (ConfigurationManager.AppSettings != null)
				{
					string reportDir = ConfigurationManager.AppSettings["reportdir"];
					if (string.IsNullOrEmpty(reportDir))
						reportDir = BaseDir + "Report";
					return reportDir;
				}else
					return null;
			}
		}

		public VarsClass()
		{
			string protocol = "http";
			string hostname = "";
			// Заголовок для протокола
			string tmp;
			// Because of the short-circuit, FRONT_END_HTTPS is read only when HTTPS is absent; the
			// header found switches to https when it contains on in any letter case.
			if ((tmp = HttpContext.Current.Request.Headers["HTTPS"]) != null ||
				(tmp = HttpContext.Current.Request.Headers["FRONT_END_HTTPS"]) != null)
				if (tmp.IndexOf("on", StringComparison.OrdinalIgnoreCase) >= 0)
					protocol = "https";
			// Заголовок для доменного имени
			if ((tmp = HttpContext.Current.Request.Headers["X-Forwarded-Host"]) != null)
			{
				// Отрезаем пробелы
				tmp = tmp.Replace(" ", "");
				// Берем первое значение из списка
				int commapos = tmp.IndexOf(',');
				// A header such as "host1, host2" becomes "host1,host2" and then "host1"; a comma
				// in first position leaves the whole value.
				if (commapos > 0)
					tmp = tmp.Substring(0, commapos);
				hostname = tmp;
			}
			else
				hostname = HttpContext.Current.Request.Headers["HOST"];
			BaseHost = string.Format("{0}://{1}", protocol, hostname);

			// Корневой каталог
			BaseAppPath = HttpContext.Current.Request.ApplicationPath;
			// Гарантия, что корневой каталог кончается на "/"
			if (string.IsNullOrEmpty(BaseAppPath) || BaseAppPath[BaseAppPath.Length - 1] != '/')
				BaseAppPath += '/';
			// Any last character other than '/' gets '/' appended, so a path ending in a backslash
			// ends with both.
			BaseDir = HttpContext.Current.Server.MapPath("~");
			// Гарантия, что корневой каталог кончается на "/"
			if (string.IsNullOrEmpty(BaseDir) || BaseDir[BaseDir.Length - 1] != '/')
				BaseDir += '/';
			// Телефон из iPhone ?
			if (HttpContext.Current.Request.UserAgent != null)
				IsIPhone = HttpContext.Current.Request.UserAgent.IndexOf("iPhone", StringComparison.Ordinal) > 0;
			else
				IsIPhone = false;
		}

		public string BaseHost { get; set; }
		public string BaseAppPath { get; set; }
		public string BaseDir { get; set; }
		/// <summary>
		/// True only when iPhone occurs after the first character of the user agent; a user agent
		/// starting with it gives false.
		/// </summary>
		public bool IsIPhone { get; set; }

		#region Глобальные переменные

		/// <summary>
		/// Тип вывода панели управления
		/// с дополнительными кнопками
		/// </summary>
		public int ControlPanelType
		{
			get { return Convert.ToInt32(Base.GetParam("ControlPanelType", "0")); }
		}

		/// <summary>
		/// Основной счет на панели управления
		/// </summary>
		public string MainAcc
		{
			get { return Base.GetParam("MainAcc", "").ToString().Trim(); }
		}

		/// <summary>
		/// Ширина экрана
		/// </summary>
		public int ScrWidth
		{
			get
			{
				int width = 1024;
				// Falls back to 1024 when the mcub_scrwidth cookie is missing or not an integer.
				if (HttpContext.Current.Request.Cookies["mcub_scrwidth"] == null)
					return width;
				int value;
				return int.TryParse(HttpContext.Current.Request.Cookies["mcub_scrwidth"].Value, out value) ? value : width;
			}
		}

		/// <summary>
		/// Высота экрана
		/// </summary>
		public int ScrHeight
		{
			get
			{
				int height = 600;
				// Falls back to 600 when the mcub_scrheight cookie is missing or not an integer.
				if (HttpContext.Current.Request.Cookies["mcub_scrheight"] == null)
					return height;
				int value;
				return int.TryParse(HttpContext.Current.Request.Cookies["mcub_scrheight"].Value, out value) ? value : height;
			}
		}

		/// <summary>
		/// Заголовок клиентской части
		/// </summary>
		public string AppTitle
		{
			get { return Base.GetParam("AppTitle", "Мобильный центр управления").ToString().Trim(); }
		}

		#endregion
	}
}
