using System;
using System.Web;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Allabex.MCUB.Core;

namespace Allabex.MCUB
{
	/// <summary>
	/// Класс Base.
	/// Базовый класс системы. Реализует доступ к основным(глобальным) переменным, константам.
	/// </summary>
	public class Base
	{
		/// <summary>
		/// Константы системы.
		/// Все системные константы должны сосредоточены здесь!
		/// </summary>
		public static class Constants
		{			
			/// <summary>
			/// Префикс таблиц системы <c>"mcub_"</c>
			/// </summary>
			public const string Prefix = "mcub_";
			/// <summary>
			/// Автор - <c>"Компания-разработчик"</c>
			/// </summary>
			public const string Author = "Компания-разработчик";
			/// <summary>
			/// Телефон службы поддержки - <c>"+7 (000) 000-00-00"</c>
			/// </summary>
			public const string AuthorPhone = "+7 (000) 000-00-00";
			/// <summary>
			/// Email службы поддержки <c>"support@vendor.example"</c>
			/// </summary>
			public const string AuthorEmail = "support@vendor.example";
			/// <summary>
			/// Сайт компании <c>"http://www.vendor.example"</c>
			/// </summary>
			public const string AuthorHttp = "http://www.vendor.example";
			/// <summary>
			/// Название системы - <c>"Мобильный центр управления"</c>
			/// </summary>
			public const string AppName = "Мобильный центр управления";
			/// <summary>
			/// Название системы на английском - <c>"MCUB"</c>
			/// </summary>
			public const string AppNameEng = "MCUB";
			/// <summary>
			/// Пространство имен <c>"Allabex.MCUB"</c>
			/// </summary>
			public const string Namespace = "Allabex.MCUB";
			/// <summary>
			/// Версия системы <c>"3.0.6"</c>
			/// </summary>
			public const string Version = "3.0.6";
			/// <summary>
			/// Имя директории с отчетами в которые не входят в отображаемые типы <c>"Дополнительно"</c>
			/// </summary>
			public const string AdditionalReportsDirDefaultName = "Дополнительно";
			/// <summary>
			/// Команда включения режима транзакций
			/// </summary>
			public const string ConnStartSQL = @"SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED SET NOCOUNT ON";
			/// <summary>
			/// Таймаут соединения с БД
			/// </summary>
			public const int commandTimeout = 100; // в секундах
			/// <summary>
			/// Тип соединения
			/// </summary>
			public const string connectionType = "false"; // окружение? (true/false)
			/// <summary>
			/// Время соединения с БД
			/// </summary>
			public const string connectionTimeout = "5"; // в секундах
			/// <summary>
			/// Использование пулинга в подключении
			/// </summary>
			public const string ispooling = "false";
		}
		#region конфигурация ?
		/// <summary>
		/// Класс хранения основных глобальных переменных
		/// </summary>
		private static VarsClass _vars = null;
		/// <summary>
		/// Получения основных глобальных переменных
		/// </summary>
		public static VarsClass Vars
		{
			// Created on first access and kept until Init clears it. The VarsClass constructor
			// reads HttpContext.Current, so the first access after Init must happen inside a
			// request.
			get
			{
                if(_vars==null)
                {
                    _vars = new VarsClass();
                }
                return _vars;
			}
		}

        /// <summary>
		/// Текущее серверное время и с клиента времени
		/// Пока не реализован корректный подсчет на клиенте из за разных зон времени
		/// </summary>
        [Obsolete("Надо, чтоб при загрузке страницы обновлялось")]
		private static Core.Time _time = null;
		public static Core.Time Time
		{
			get
			{
                if (_time==null)
                {
                    _time = new Core.Time();
                }
                return _time;
			}
		}
		/// <summary>
		/// Параметры из таблицы PARAMETERS	
		/// </summary>
		private static Hashtable _parameters = null;
		public static Hashtable Params
		{
			get
			{
                // The field is read once into a local, so a concurrent Init that nulls _parameters
                // cannot make this getter return null.
                Hashtable parameters = _parameters;
                if (parameters == null)
				{
					parameters = new Hashtable();
					DataSet ds = SqlCommon.ExecuteDataSet("SELECT [key],[value] FROM mcub_parameters");
					// Only a result with exactly one table is read. Any other shape leaves the
					// table empty, and that empty table is still cached until Init.
					if(ds.Tables.Count==1)
					{
						foreach(DataRow dr in ds.Tables[0].Rows)
						{
							// If a key appears in several rows, the last row wins.
							parameters[dr["key"]] = dr["value"];
						}
					}					
					_parameters = parameters;
				}
                return parameters;
			}
		}
		public static String GetParam(string key, string def = "")
		{
			if(Params.ContainsKey(key))
			{
				// A stored value that is not a string, such as DBNull or a numeric column value,
				// returns null rather than def.
				return Params[key] as string;
			}
			return def;
		}
		#endregion

		#region хранилища

		/// <summary>
		/// Сессионное хранилище
		/// устарело, начиная с версии 2.0.0.0 переходит на Request.Params используя порт-прослойку через Global.asax
		/// </summary>
        [Obsolete]
		public static Hashtable Trash = new Hashtable();

		/// <summary>
		/// Сессионное хранилище для модулей, ключ строится по идентификатору сессии
		/// </summary>
        [Obsolete]
		public static Hashtable SessionTrash
		{
			get
			{ 
				// The key is the session ID, so this needs an active session. Data lives in the
				// process-wide Trash table and is not removed when the session ends.
				var key = "SessionTrash_" + HttpContext.Current.Session.SessionID;
				// Locking Trash makes check-and-create atomic, so concurrent requests of one
				// session get the same table.
				lock (Trash)
				{
					if(!(Trash[key] is Hashtable))
					{
						Trash[key] = new Hashtable();
					}
					return Trash[key] as Hashtable;
				}
			}
		}
        /// <summary>
        /// Each thread gets its own copy, and a field initializer would run on one thread only, so
        /// the getter creates the table lazily. Threads are reused across requests, so Init must
        /// null this or data carries over into the next request on that thread.
        /// </summary>
        [ThreadStatic]
        public static Hashtable requestTrash;
		/// <summary>
		/// Хранилище для передачи данных в пределах запроса (свое у каждого потока, обрабатывающего запрос)
		/// Очищается методом Init
		/// </summary>
		public static Hashtable RequestTrash
		{
			get
			{
                if(requestTrash==null)
                {
                    requestTrash = new Hashtable();
                }
                return requestTrash;
			}
		}
		#endregion
                
        /// <summary>
        /// Only requestTrash is per thread. The other fields are shared by all threads, so clearing
        /// them also drops the cached values for every concurrent request.
        /// </summary>
        public static void Init()
        {
            requestTrash = null;
            _parameters = null;
            _time = null;
            _vars = null;
        }
	}
}
