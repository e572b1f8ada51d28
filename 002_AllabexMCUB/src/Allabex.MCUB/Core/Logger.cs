/*
 * Wraps one log4net logger in a lazily created, process-wide instance and offers static level
 * methods that prefix each message with request context. The first use of Current configures
 * log4net from log.config in the web application root, so it needs an active HTTP request. Each
 * level method checks that its level is enabled, and only then calls ExtractInfo. ExtractInfo adds
 * the user name, client address, session ID, and the calling file and method.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Web;
using log4net;
using System.Reflection;

namespace Allabex.MCUB.Core
{
    public class Logger
    {
        private log4net.ILog log;

        private Logger()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(HttpContext.Current.Server.MapPath("log.config")));

            log = log4net.LogManager.GetLogger("WebBudget.Logging");
        }

        /// <summary>
        /// Marked volatile so that a thread passing the unlocked null check sees a fully
        /// constructed instance.
        /// </summary>
        private static volatile Logger m_current = null;
        private static object syncRoot = new Object();

        public static Logger Current
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each creating a Logger and configuring
                // log4net twice.
                if (m_current == null)
                {
                    lock (syncRoot)
                    {
                        if (m_current == null)
                        {
                            m_current = new Logger();
                        }
                    }
                }

                return m_current;
            }
        }

        public static void Debug(string message)
        {
            // Checking the level first skips the stack walk and formatting in ExtractInfo when the
            // message would be dropped anyway.
            if (Logger.Current.log.IsDebugEnabled)
            {
                Logger.Current.log.Debug(ExtractInfo(message));
            }
        }

        public static void Info(string message)
        {
            if (Logger.Current.log.IsInfoEnabled)
            {
                Logger.Current.log.Info(ExtractInfo(message));
            }
        }

        public static void Warn(string message)
        {
            if (Logger.Current.log.IsWarnEnabled)
            {
                Logger.Current.log.Warn(ExtractInfo(message));
            }
        }

        public static void Error(string message, Exception e)
        {
            if (Logger.Current.log.IsErrorEnabled)
            {
                Logger.Current.log.Error(ExtractInfo(message), e);
            }
        }

        public static void Error(string message)
        {
            if (Logger.Current.log.IsErrorEnabled)
            {
                Logger.Current.log.Error(ExtractInfo(message));
            }
        }

        public static void Fatal(string message)
        {
            if (Logger.Current.log.IsFatalEnabled)
            {
                Logger.Current.log.Fatal(ExtractInfo(message));
            }
        }

        private static string ExtractInfo(string message)
        {
            // Frame 0 is ExtractInfo and frame 1 is the public level method, so depth 2 is the
            // code that called Logger.Debug, Info and the others. A call from any other depth
            // would report the wrong caller.
            var sf = new StackFrame(2, true);
            var method = sf.GetMethod().ToString();
            var fileName = System.IO.Path.GetFileName(sf.GetFileName());

            // The literal text "null" marks requests that have no session.
            var SessionID = "null";
            if (System.Web.HttpContext.Current.Session != null && System.Web.HttpContext.Current.Session.SessionID != null)
            {
                SessionID = System.Web.HttpContext.Current.Session.SessionID;
            }

            return string.Format(
            "[{0}@{1}] [SessionID:{2}] [{3} - {4}] {5}",
            Base.Vars.User != null ? Base.Vars.User.Name : "-",
            System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"],
            SessionID,
            fileName,
            method,
            message);
        }
    }
}
