/*
 * Static ADO.NET helpers that the web app uses to query SQL Server. Overloads that take no
 * connection use Base.Vars.ConnectionString and create the connection through NewSqlConnection,
 * which first runs a fixed block of SET options that includes READ UNCOMMITTED. They then run
 * optional pre-scripts and the query on that connection and dispose it in a using block. Execution
 * goes through the SqlHelper class. Most executors log a SqlException with the query, procedure
 * and number, append every SqlError to HelpLink, and rethrow it. Reads and writes of object
 * properties are text calls to database functions and procedures, with values quoted by
 * EscapeLiteral.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Web;
using System.Web.Security;
using System.Xml;
using Allabex.MCUB.Core;
using Allabex.MCUB.Models;
using Microsoft.ApplicationBlocks.Data;

namespace Allabex.MCUB
{
    public class SqlCommon
    {
        /// <summary>
        /// Opens and closes a connection on the current connection string; any exception, not only
        /// SqlException, gives false, so a caller cannot tell bad credentials from an unreachable
        /// server.
        /// </summary>
        public static bool TestConnection()
        {
            try
            {
                using (SqlConnection testCon = new SqlConnection(Base.Vars.ConnectionString))
                {
                    testCon.Open();
                    testCon.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Both GetScalar overloads delegate to ExecuteScalar, so a missing result comes back as
        /// null and any other value as its ToString text.
        /// </summary>
        public static string GetScalar(string queryString)
        {
            return ExecuteScalar(Base.Vars.ConnectionString, queryString);
        }

        public static string GetScalar(string queryString, string connString)
        {
            return ExecuteScalar(connString, queryString);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' literal, e.g. O'Neil becomes
        /// O''Neil; null stays null, and string.Format then inserts it as an empty string, giving
        /// ''.
        /// </summary>
        private static string EscapeLiteral(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public static string GetUserObjectPropertyValue(string aObject, string objectField)
        {
            return GetUserObjectPropertyValue(aObject, objectField, NewSqlConnection(Base.Vars.ConnectionString));
        }

        public static string GetUserObjectPropertyValue(string aObject, string objectField, SqlConnection sc)
        {
            // Reads a user-level value: the third argument to dbo.get_val is 0 here, while
            // GetSystemObjectPropertyValue passes null.
            return ExecuteScalar(sc, string.Format("select dbo.get_val('{0}','{1}', 0)", EscapeLiteral(aObject), EscapeLiteral(objectField)));
        }

        /// <summary>
        /// Builds one text batch: the SET options, an optional temp table #tFormConsDoc holding
        /// objCode, an exec of m_exec_squery or m_exec_query, and a drop of that temp table. The
        /// rows fill the table named data in ds. With AcceptChangesDuringFill off, the filled rows
        /// stay in the Added state.
        /// </summary>
        public static void getData(DataSet ds, SqlConnection cn, string repNum, string param, bool squery, String group, object objCode)
        {
            SqlDataAdapter da = new SqlDataAdapter();
            da.AcceptChangesDuringFill = false;
            string allscript = "SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED SET NOCOUNT ON ";
            if (objCode != null)
            {
                allscript += string.Format("create table #tFormConsDoc(doc_code varchar(30)) insert into #tFormConsDoc(doc_code) values('{0}') ", EscapeLiteral(objCode));
            }
            if (squery)
            {
                // repNum, param and group go into the text without quoting or escaping, so callers
                // must pass them already written as SQL arguments; e.g. repNum 12 and param 'abc'
                // give exec m_exec_squery 12,'abc'. A group fills the fourth argument, with an
                // empty string as the third.
                if (group != null)
                    allscript += string.Format("exec m_exec_squery {0},{1},'',{2}", repNum, param, group);
                else
                    allscript += string.Format("exec m_exec_squery {0},{1}", repNum, param);
            }
            else
            {
                if (group != null)
                    allscript += string.Format("exec m_exec_query {0},{1},'',{2}", repNum, param, group);
                else
                    allscript += string.Format("exec m_exec_query {0},{1}", repNum, param);
            }
            // The drop is added only when the temp table was created above.
            if (objCode != null)
            {
                allscript += " drop table #tFormConsDoc";
            }
            SqlCommand cmd = new SqlCommand(allscript);
            cmd.Connection = cn;
            cmd.CommandTimeout = Base.Constants.commandTimeout;
            cmd.CommandType = CommandType.Text;
            da.SelectCommand = cmd;
            // Opens the connection only if it is not already open, and closes it after Fill even
            // when the caller had opened it.
            if (cn.State != ConnectionState.Open)
                cn.Open();
            da.Fill(ds, "data");
            cn.Close();
        }

        public static string GetObjectId(string aObject)
        {
            // Uses the default connection string; the id comes back as text, or null when no row
            // is returned.
            return GetScalar(string.Format("select dbo.obj_id('{0}')", EscapeLiteral(aObject)));
        }

        /// <summary>
        /// Returns only the first column of the first row of the table function get_val_rec_user.
        /// </summary>
        public static string GetUserObjectPropertyValueRec(string aObject, string objectField)
        {
            return ExecuteScalar(Base.Vars.ConnectionString, string.Format("select * from dbo.get_val_rec_user('{0}','{1}', 0)", EscapeLiteral(aObject), EscapeLiteral(objectField)));
        }

        public static string GetSystemObjectPropertyValue(string aObject, string objectField)
        {
            return ExecuteScalar(Base.Vars.ConnectionString, string.Format("select dbo.get_val('{0}','{1}', null)", EscapeLiteral(aObject), EscapeLiteral(objectField)));
        }

        /// <summary>
        /// Установка значения свойств объектов
        /// </summary>
        /// <param name="aObject"></param>
        /// <param name="objectField"></param>
        /// <param name="fieldValue"></param>
        public static void SetObjectPropertyValue(string aObject, string objectField, string fieldValue)
        {
            // Writes through set_val with 0 as the third argument, the same flag that the
            // user-level reads pass.
            ExecuteNonQuery(string.Format("exec set_val '{0}', '{1}', 0, '{2}'", EscapeLiteral(aObject), EscapeLiteral(objectField), EscapeLiteral(fieldValue)));
        }

        public static void SetObjectPropertyValue(string nProcedure, string aObject, string objectField, string fieldValue)
        {
            // nProcedure goes in unquoted and must be a valid procedure name; the three values are
            // passed to the named parameters @ObjCode, @PropCode and @Value as escaped literals.
            ExecuteNonQuery(string.Format("exec {0} @ObjCode='{1}', @PropCode='{2}', @Value='{3}'", nProcedure, EscapeLiteral(aObject), EscapeLiteral(objectField), EscapeLiteral(fieldValue)));
        }

        public static void SQLCheckRegistration(SqlConnection sqlConnection)
        {
        }

        public static void CheckSQLUserNullError(SqlException ex)
        {
        }

        /// <summary>
        /// Adds one bracketed line per SqlError (procedure, line, severity class, message, ending
        /// in &lt;br&gt;) to HelpLink, so the HTML-ready details travel with the rethrown
        /// exception.
        /// </summary>
        private static void CorrectSqlExceptionHelpLink(SqlException ex)
        {
            foreach (SqlError sqlError in ex.Errors)
            {
                ex.HelpLink += string.Format("[PROC: {0}][LN: {1}][SL: {2}][MS: {3}]<br>", sqlError.Procedure, sqlError.LineNumber, sqlError.Class, sqlError.Message);
            }
        }
        
        /// <summary>
        /// Создаёт и возвращает подключённый экземпляр <see cref="SqlConnection"/>, 
        /// проверяя наличие регистрации пользователя
        /// </summary>
        /// <returns></returns>
        public static SqlConnection NewSqlConnection()
        {
            return NewSqlConnection(Base.Vars.ConnectionString);
        }

        /// <summary>
        /// Создаёт и возвращает подключённый экземпляр <see cref="SqlConnection"/>, 
        /// проверяя наличие регистрации пользователя
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static SqlConnection NewSqlConnection(string connectionString)
        {
            // Each new connection first runs the SET options batch through ExecuteNonQuery, so
            // creating one already talks to the server and can throw a logged SqlException.
            SqlConnection result = new SqlConnection(connectionString);
            SQLCheckRegistration(result);
            ExecuteNonQuery(result, "SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED SET NOCOUNT ON");
            return result;
        }

        #region Выполнение запросов
        public static void ExecuteNonQuery(string queryString)
        {
            ExecuteNonQuery(Base.Vars.ConnectionString, queryString);
        }

        public static void ExecuteNonQuery(string connectionString, string queryString)
        {
            ExecuteNonQuery(connectionString, queryString, null);
        }

        public static void ExecuteNonQuery(string queryString, params StringCollection[] preScripts)
        {
            ExecuteNonQuery(Base.Vars.ConnectionString, queryString, preScripts);
        }

        /// <summary>
        /// Pre-scripts run in order on the same connection before the main query, and the
        /// connection is disposed when both are done.
        /// </summary>
        public static void ExecuteNonQuery(string connectionString, string queryString, params StringCollection[] preScripts)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                ExecuteNonQuery(conn, preScripts);
                ExecuteNonQuery(conn, queryString);
            }
        }

        /// <summary>
        /// Each string in each collection runs as its own command; a null array returns at once.
        /// </summary>
        public static void ExecuteNonQuery(SqlConnection sqlConnection, params StringCollection[] preScripts)
        {
            if (preScripts == null)
            {
                return;
            }
            foreach (StringCollection sc in preScripts)
            {
                foreach (string str in sc)
                {
                    ExecuteNonQuery(sqlConnection, str);
                }
            }
        }

        public static void ExecuteNonQuery(SqlConnection sqlConnection, string queryString)
        {
            // A null or empty query is a no-op and never reaches the server.
            if (string.IsNullOrEmpty(queryString))
            {
                return;
            }
            try
            {
                SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, queryString, Base.Constants.commandTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString,
                                           ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Binds the command to the given connection and the shared timeout, runs it for its side
        /// effects, and returns the same command so the caller can read its parameters afterwards.
        /// </summary>
        public static SqlCommand ExecuteSQLCommand(SqlConnection sqlConnection, SqlCommand sqlCommand)
        {
            try
            {
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = Base.Constants.commandTimeout;
                sqlCommand.ExecuteNonQuery();

                return sqlCommand;
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", sqlCommand.CommandText,
                                           ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        public static SqlCommand ExecuteSQLCommand(SqlCommand sqlCommand)
        {
            return ExecuteSQLCommand(Base.Vars.ConnectionString, sqlCommand);
        }

        public static SqlCommand ExecuteSQLCommand(string connectionString, SqlCommand sqlCommand)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                return ExecuteSQLCommand(conn, sqlCommand);
            }
        }

        public static DataTable ExecuteDataTable(string queryString)
        {
            return ExecuteDataTable(Base.Vars.ConnectionString, queryString);
        }

        public static DataTable ExecuteDataTable(string connectionString, string queryString)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                return ExecuteDataTable(conn, queryString);
            }
        }

        /// <summary>
        /// Returns only the first table of the result, or null when the helper returns no DataSet
        /// or one with no tables. A SqlException here passes through without the logging and
        /// HelpLink step.
        /// </summary>
        public static DataTable ExecuteDataTable(SqlConnection sqlConnection, string queryString)
        {
            Logger.Debug(queryString);
            DataSet ds = SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, queryString, Base.Constants.commandTimeout);
            if (ds == null || ds.Tables.Count == 0)
            {
                return null;
            }
            return ds.Tables[0];
        }

        public static DataSet ExecuteDataSet(string queryString)
        {
            return ExecuteDataSet(Base.Vars.ConnectionString, queryString);
        }

        public static DataSet ExecuteDataSet(string connectionString, string queryString)
        {
            return ExecuteDataSet(connectionString, queryString, null);
        }

        public static DataSet ExecuteDataSet(string queryString, params StringCollection[] preScripts)
        {
            return ExecuteDataSet(Base.Vars.ConnectionString, queryString, preScripts);
        }

        public static DataSet ExecuteDataSet(string connectionString, string queryString, params StringCollection[] preScripts)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                return ExecuteDataSet(conn, queryString, preScripts);
            }
        }

        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString)
        {
            return ExecuteDataSet(sqlConnection, queryString, null);
        }

        /// <summary>
        /// Pre-scripts run, and any failure among them is logged by ExecuteNonQuery, before the
        /// main query is logged and executed.
        /// </summary>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, string queryString, params StringCollection[] preScripts)
        {
            ExecuteNonQuery(sqlConnection, preScripts);
            Logger.Debug(queryString);
            try
            {
                return SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, queryString, Base.Constants.commandTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString,
                                           ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Always uses the default connection string; the pre-scripts and the command share one
        /// connection.
        /// </summary>
        public static DataSet ExecuteDataSet(SqlCommand sqlCommand, params StringCollection[] preScripts)
        {
            using (SqlConnection conn = NewSqlConnection(Base.Vars.ConnectionString))
            {
                ExecuteNonQuery(conn, preScripts);
                return ExecuteDataSet(conn, sqlCommand);
            }
        }

        /// <summary>
        /// Fills a new DataSet through a SqlDataAdapter, so the result sets get the adapter's
        /// default table names (Table, Table1, and so on).
        /// </summary>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, SqlCommand sqlCommand)
        {
            Logger.Debug(sqlCommand.CommandText);
            try
            {
                DataSet ds = new DataSet();
                sqlCommand.Connection = sqlConnection;
                sqlCommand.CommandTimeout = Base.Constants.commandTimeout;
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                adapter.Fill(ds);
                return ds;
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("Ошибка ExecuteDataSet(SqlConnection, out SqlCommand) [{0} :: {1}]", ex.Procedure,
                                           ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The overloads without useTableIdx pass false, and those without a connection string use
        /// Base.Vars.ConnectionString.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(string queryString)
        {
            return ExecuteDataSetByDataReader(Base.Vars.ConnectionString, queryString, false);
        }

        public static DataSetInfo ExecuteDataSetByDataReader(string queryString, bool useTableIdx)
        {
            return ExecuteDataSetByDataReader(Base.Vars.ConnectionString, queryString, useTableIdx);
        }

        /// <summary>
        /// Используется при работе с потоковйы чтением
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString)
        {
            return ExecuteDataSetByDataReader(connectionString, queryString, false);
        }

        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx)
        {
            return ExecuteDataSetByDataReader(connectionString, queryString, useTableIdx, null);
        }

        public static DataSetInfo ExecuteDataSetByDataReader(string queryString, params StringCollection[] preScripts)
        {
            return ExecuteDataSetByDataReader(Base.Vars.ConnectionString, queryString, false, preScripts);
        }

        /// <summary>
        /// Используется при работе с потоковйы чтением
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="queryString"></param>
        /// <returns></returns>
        public static DataSetInfo ExecuteDataSetByDataReader(string connectionString, string queryString, bool useTableIdx, params StringCollection[] preScripts)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                ExecuteNonQuery(conn, preScripts);
                return ExecuteDataSetByDataReader(conn, queryString, useTableIdx);
            }
        }

        /// <summary>
        /// Only failures while starting the reader are handled here; reading is done by the reader
        /// overload with useIdxTable false, and the using block disposes the reader after the
        /// tables are built.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString)
        {
            SqlDataReader sqlIdr = null;
            try
            {
                SqlCommand cmd = new SqlCommand(queryString, sqlConnection);
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = Base.Constants.commandTimeout;
                sqlIdr = cmd.ExecuteReader();
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure,
                                           ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }

            using (sqlIdr)
            {
                return ExecuteDataSetByDataReader(sqlIdr, false);
            }
        }

        public static DataSetInfo ExecuteDataSetByDataReader(SqlConnection sqlConnection, string queryString, bool useTableIdx)
        {
            SqlDataReader sqlIdr = null;
            try
            {
                SqlCommand cmd = new SqlCommand(queryString, sqlConnection);
                cmd.CommandType = CommandType.Text;
                cmd.CommandTimeout = Base.Constants.commandTimeout;
                sqlIdr = cmd.ExecuteReader();
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure,
                                           ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }            
            using (sqlIdr)
            {
                return ExecuteDataSetByDataReader(sqlIdr, useTableIdx);
            }
        }

        /// <summary>
        /// Copies every result set of the reader into its own DataTable. Along the way it records
        /// the SQL type of each column in FieldTypes and the size of each char column in
        /// FieldSizes.
        /// </summary>
        public static DataSetInfo ExecuteDataSetByDataReader(SqlDataReader sqlDataReader, bool useIdxTable)
        {
            DataSetInfo result;
            try
            {
                result = new DataSetInfo();

                int tableNum = 0;
                do
                {
                    DataTable dt = new DataTable();
                    DataTable tableSchema = sqlDataReader.GetSchemaTable();
                    for (int i = 0; i < sqlDataReader.FieldCount; i++)
                    {
                        // Column names are lowercased. The DataTable column keeps the plain name,
                        // while the FieldTypes and FieldSizes key has the result-set number
                        // appended: zero-based with useIdxTable, one-based without. E.g. column
                        // Name in the second result set has key name1 with useIdxTable and name2
                        // without.
                        string colName = string.Format("{0}", tableSchema.Rows[i]["ColumnName"]).ToLower();
                        SqlDbType colType = (SqlDbType)tableSchema.Rows[i]["ProviderType"];
                        Type colDataType = (Type)tableSchema.Rows[i]["DataType"];
                        int colSize = (int)tableSchema.Rows[i]["ColumnSize"];
                        dt.Columns.Add(colName, colDataType);

                        colName = useIdxTable ? string.Format("{0}{1}", colName, tableNum) : string.Format("{0}{1}", colName, tableNum+1);
                        
                        // A key already present keeps its first entry.
                        if (!result.FieldTypes.Contains(colName))
                        {
                            switch (colType)
                            {
                                // Char and VarChar are stored as text such as VarChar(50), and
                                // their size also goes to FieldSizes. Decimal becomes text such as
                                // Decimal(18,2) from precision and scale. Every other type is
                                // stored as the SqlDbType value itself, not as text.
                                case SqlDbType.Char:
                                case SqlDbType.VarChar:
                                    result.FieldTypes.Add(colName, string.Format("{0}({1})", colType, colSize));
                                    if (!result.FieldSizes.Contains(colName))
                                    {
                                        result.FieldSizes.Add(colName, colSize);
                                    }
                                    break;
                                case SqlDbType.Decimal:
                                    object precision = tableSchema.Rows[i]["NumericPrecision"];
                                    object scale = tableSchema.Rows[i]["NumericScale"];
                                    result.FieldTypes.Add(colName, string.Format("{0}({1},{2})", colType, precision, scale));
                                    break;
                                default:
                                    result.FieldTypes.Add(colName, colType);
                                    break;
                            }
                        }
                    }
                    // Values are copied as object arrays in reader order, which matches the column
                    // order added above.
                    while (sqlDataReader.Read())
                    {
                        object[] rowVals = new object[sqlDataReader.FieldCount];
                        sqlDataReader.GetValues(rowVals);
                        dt.Rows.Add(rowVals);
                    }
                    // With useIdxTable the table is named by its one-based position, so the second
                    // result set is table 2 while its field keys end in 1. Without it the table
                    // keeps an empty name and the DataSet assigns a default one.
                    tableNum++;
                    dt.TableName = useIdxTable ? tableNum.ToString() : dt.TableName;
                    result.Data.Tables.Add(dt);
                }
                while (sqlDataReader.NextResult());
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("SQL-ошибка при выполнении ExecuteDataSetByDataReader [{0} :: {1}]", ex.Procedure,
                                           ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
            return result;
        }

        private static XmlReader ExecuteXmlReader(SqlConnection sqlConnection, string queryString)
        {
            try
            {
                return SqlHelper.ExecuteXmlReader(sqlConnection, CommandType.Text, queryString, Base.Constants.commandTimeout);
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString,
                                           ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }

        public static XmlDocument ExecuteXmlDocument(string queryString)
        {
            using (SqlConnection conn = NewSqlConnection(Base.Vars.ConnectionString))
            {
                XmlDocument resultDoc = new XmlDocument();
                // The reader is fully loaded into the XmlDocument before the connection's using
                // block ends, so the returned document does not depend on the connection.
                using (XmlReader reader = ExecuteXmlReader(conn, queryString))
                {
                    resultDoc.Load(reader);
                }
                return resultDoc;
            }
        }

        public static string ExecuteScalar(string connectionString, string queryString)
        {
            using (SqlConnection conn = NewSqlConnection(connectionString))
            {
                return ExecuteScalar(conn, queryString);
            }
        }

        /// <summary>
        /// Unlike the other helpers, this opens the connection itself and prepends SET options
        /// without READ UNCOMMITTED or NOCOUNT. It binds the given parameters and uses its own
        /// command timeout instead of Base.Constants.commandTimeout. On any exception it logs and
        /// returns null instead of throwing.
        /// </summary>
        public static DataSet GetDS(string strComm, SqlConnection sc, params SqlParameter[] parameters)
        {
            DataSet result = new DataSet();
            try
            {
                if (sc.State != ConnectionState.Open)
                    sc.Open();
                SqlDataAdapter da = new SqlDataAdapter("SET ANSI_NULLS ON SET ARITHABORT ON SET CONCAT_NULL_YIELDS_NULL ON SET ANSI_PADDING ON SET ANSI_WARNINGS ON SET NUMERIC_ROUNDABORT OFF " + strComm, sc);
                da.AcceptChangesDuringFill = false;
                da.SelectCommand.CommandTimeout = 1000000;
                da.SelectCommand.Parameters.AddRange(parameters);
                da.Fill(result);
            }
            catch (SqlException ex)
            {
                Logger.Error(string.Format("{0} [{1}]", strComm, sc.ConnectionString), ex);
                result = null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// No row gives a null result and thus null; a database NULL comes back as DBNull, whose
        /// ToString is an empty string.
        /// </summary>
        public static string ExecuteScalar(SqlConnection sqlConnection, string queryString)
        {
            Logger.Debug(queryString);
            try
            {
                object result = SqlHelper.ExecuteScalar(sqlConnection, CommandType.Text, queryString, Base.Constants.commandTimeout);
                return result != null ? result.ToString() : null;
            }
            catch (SqlException ex)
            {
                CheckSQLUserNullError(ex);
                Logger.Error(string.Format("Ошибка при выполнении запроса [{0} :: {1} :: {2}]", queryString,
                                           ex.Procedure, ex.Number), ex);
                CorrectSqlExceptionHelpLink(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Значение первого столбца первой строки команды с параметрами
        /// </summary>
        public static string ExecuteScalar(SqlCommand sqlCommand)
        {
            using (SqlConnection conn = NewSqlConnection(Base.Vars.ConnectionString))
            {
                sqlCommand.Connection = conn;
                sqlCommand.CommandTimeout = Base.Constants.commandTimeout;
                object result = sqlCommand.ExecuteScalar();
                return result != null ? result.ToString() : null;
            }
        }
        #endregion

        public static string ExecuteScalar(string queryString)
        {
            return ExecuteScalar(Base.Vars.ConnectionString, queryString);
        }


        /// <summary>
        /// Builds a connection string for another server or database by replacing the current
        /// user's SqlServer and DataBase text in the default string. An empty argument keeps that
        /// part. Replace changes every occurrence, so with SqlServer srvA and server srvB each srvA
        /// becomes srvB, and text that does not appear leaves the string unchanged.
        /// </summary>
        public static string getConnString(string server, string database)
        {
            string connstr = Base.Vars.ConnectionString;
            if(!string.IsNullOrEmpty(server))
                connstr = connstr.Replace(Base.Vars.User.SqlServer, server);
            
            if(!string.IsNullOrEmpty(database))
                connstr = connstr.Replace(Base.Vars.User.DataBase, database);

            return connstr;
        }

        internal static SqlConnection NewSqlConnection(string server, string database)
        {
            // Creates a connection for the given server and database pair through the same path as
            // the other connections, including the SET options batch.
            return NewSqlConnection(getConnString(server, database));
            
        }
    }
}
