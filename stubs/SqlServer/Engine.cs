// Заглушка Microsoft SQL Server: база в памяти (таблицы, процедуры, функции, логины) и выполнение пакетов T-SQL.
// Текст разбирает Microsoft.SqlServer.TransactSql.ScriptDom, выполняет свой интерпретатор (Runner).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    public class BatchResult
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public SqlError Error;
    }

    public class Session
    {
        public readonly Engine Engine;
        public readonly string Login;
        public readonly Dictionary<string, Table> TempTables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        public int RowCount;
        public Session(Engine engine, string login) { Engine = engine; Login = login; }
    }

    public class Engine
    {
        public readonly Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, ProcedureStatementBody> Procedures = new Dictionary<string, ProcedureStatementBody>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, FunctionStatementBody> Functions = new Dictionary<string, FunctionStatementBody>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly object sync = new object();

        public bool CheckLogin(string user, string password)
        {
            lock (sync) return Logins.TryGetValue(user, out string p) && p == password;
        }

        public static IList<TSqlStatement> Parse(string sql)
        {
            var parser = new TSql160Parser(true);
            var script = (TSqlScript)parser.Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0)
                throw new SqlError($"Incorrect syntax near line {errors[0].Line}: {errors[0].Message}", 102, 15);
            // All batches are flattened into one list and run by one Runner. A variable declared
            // before GO therefore stays visible after it, whereas in SQL Server a local variable
            // lives only for its batch.
            return script.Batches.SelectMany(b => b.Statements).ToList();
        }

        /// <summary>
        /// Выполняет пакет; declarations и parameters - объявления и значения параметров sp_executesql
        /// </summary>
        public BatchResult Execute(Session session, string sql, string declarations = null, Dictionary<string, object> parameters = null)
        {
            var result = new BatchResult();
            // One lock serializes every batch of every session, unlike SQL Server, which runs
            // sessions concurrently.
            lock (sync)
            {
                try
                {
                    var runner = new Runner(session, result.Sets);
                    if (!string.IsNullOrEmpty(declarations)) runner.Bind(Parse("declare " + declarations), parameters);
                    runner.Run(Parse(sql));
                }
                catch (SqlError e) { result.Error = e; }
                catch (ReturnSignal) { }
                catch (Exception e) { result.Error = new SqlError(e.Message); }
            }
            if (result.Error != null)
                Console.Error.WriteLine($"[{session.Login}] ошибка: {result.Error.Message}\n{sql}");
            return result;
        }

        /// <summary>Выполняет файл сценария (пакеты, разделенные GO) от имени системы</summary>
        public void RunScript(string path)
        {
            var result = Execute(new Session(this, "sa"), File.ReadAllText(path));
            if (result.Error != null)
                throw new Exception($"{path}: {result.Error.Message}");
        }
    }

    class ReturnSignal : Exception
    {
        public object Value;
        public ReturnSignal(object value) { Value = value; }
    }

    public class Variable
    {
        public SqlType Type;
        public int Scale = -1;
        public object Value;
        public Table Table;
    }
}
