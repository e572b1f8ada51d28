/*
 * Holds the current web user's SQL server, database, login and password in fields mirrored to the
 * ASP.NET session, plus per-user key/value settings stored in mcub_user_params. The constructor
 * copies session values into the fields, and each setter writes its new value back to the session,
 * so a later UserID in the same session sees it. Settings are cached in userParams per instance.
 * Their database rows are keyed by UID, which is looked up from the login name on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Web;

namespace Allabex.MCUB
{
    /// <summary>
    /// Данные пользователя в системе Бюджет-WEB.
    /// </summary>
    [Serializable]
    public class UserID
    {
        /// <summary>
        /// Per-instance cache of settings that is not stored in the session, so a new instance
        /// reads settings from the database again.
        /// </summary>
        private Dictionary<string, string> userParams = new Dictionary<string, string>();
        private string server = "";
        private string database = "";
        private string name = "";
        private string uid = "";
        private string pass = "";

        public UserID()
        {
            // HttpContext.Current must exist. Without a session every field stays an empty string,
            // and a session value that is not a string also becomes empty.
            if (HttpContext.Current.Session != null)
            {
                server = HttpContext.Current.Session["server"] is string ? (string)HttpContext.Current.Session["server"] : "";
                database = HttpContext.Current.Session["database"] is string ? (string)HttpContext.Current.Session["database"] : "";
                name = HttpContext.Current.Session["name"] is string ? (string)HttpContext.Current.Session["name"] : "";
                uid = HttpContext.Current.Session["uid"] is string ? (string)HttpContext.Current.Session["uid"] : "";
                pass = HttpContext.Current.Session["pass"] is string ? (string)HttpContext.Current.Session["pass"] : "";
                userParams = new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Login имя для соединения с SQL-сервером. 
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["name"] = name;
                }
            }
        }

        public string UID
        {
            get
            {
                // An empty uid triggers a lookup in s_users by Name, and the result is cached in
                // the field only, not in the session.
                if (uid == "")
                {
                    uid = SqlCommon.GetScalar(string.Format("select uid from s_users where loginame='{0}'", (Name ?? "").Replace("'", "''")));
                }
                return uid;
            }
            set
            {
                uid = value;
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["uid"] = uid;
                }
            }
        }


        /// <summary>
        /// Пароль для соединения с SQL-сервером.
        /// </summary>
        public string Password
        {
            get
            {
                return pass;
            }
            set
            {
                pass = value;
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["pass"] = pass;
                }
            }
        }


        public string DataBase
        {
            get
            {
                return database;
            }
            set
            {
                database = value;
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["database"] = database;
                }
            }
        }



        public string SqlServer
        {
            get
            {
                return server;
            }
            set
            {
                server = value;
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["server"] = server;
                }
            }
        }

        /// <summary>
        /// Сохраняет параметр в базе и в коллекции userParams.
        /// </summary>
        public void SetParam(string key, string value)
        {
            // The UPDATE runs first and the INSERT runs only when it touched no rows, so an
            // existing row for the user and key is overwritten rather than duplicated.
            SqlCommon.ExecuteDataSet(
                string.Format(@"
				UPDATE mcub_user_params SET [value]='{2}' WHERE [user_id]='{0}' AND [key]='{1}'
				if @@rowcount = 0
				begin
					INSERT INTO mcub_user_params([user_id], [key], [value]) VALUES('{0}','{1}','{2}')
				end
			", (UID ?? "").Replace("'", "''"), (key ?? "").Replace("'", "''"), (value ?? "").Replace("'", "''"))
            );

            userParams[key] = value;
        }

        /// <summary>
        /// Возращает параметр пользователя.
        /// Если параметр отсутствует то возвращает значение по умолчанию.
        /// </summary>
        public string GetParam(string key, string defaultvalue = "")
        {
            // A cached key returns without a query, even if the database row changed since.
            if (userParams != null && userParams.ContainsKey(key))
            {
                return userParams[key];
            }

            string val = SqlCommon.ExecuteScalar(
                string.Format(@"
				SELECT [value] FROM mcub_user_params WHERE [user_id]='{0}' AND [key]='{1}'
			", (UID ?? "").Replace("'", "''"), (key ?? "").Replace("'", "''"))
            );

            // A missing row yields defaultvalue, which is then cached, so later calls for that key
            // return it even when they pass a different default.
            if (val == null)
            {
                val = defaultvalue;
            }

            userParams[key] = val;

            return val;
        }

    }
}
