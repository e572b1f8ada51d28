// Заглушка Microsoft SQL Server: интерпретатор инструкций T-SQL (переменные, управление, DML, DDL, EXEC).
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    public partial class Runner
    {
        readonly Session S;
        readonly Engine E;
        readonly List<ResultSet> Out;
        readonly Dictionary<string, Variable> Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);

        public Runner(Session session, List<ResultSet> output)
        {
            S = session;
            E = session.Engine;
            Out = output;
        }

        public void Run(IEnumerable<TSqlStatement> statements)
        {
            foreach (var st in statements) Exec(st);
        }

        /// <summary>Параметры sp_executesql: объявляет переменные и присваивает им переданные значения</summary>
        public void Bind(IEnumerable<TSqlStatement> declarations, Dictionary<string, object> values)
        {
            Run(declarations);
            foreach (var (name, value) in values) Assign(name, AssignmentKind.Equals, value);
        }

        void Exec(TSqlStatement st)
        {
            switch (st)
            {
                case SelectStatement sel: ExecSelect(sel); break;
                case InsertStatement ins: ExecInsert(ins.InsertSpecification); break;
                case UpdateStatement upd: ExecUpdate(upd.UpdateSpecification); break;
                case DeleteStatement del: ExecDelete(del.DeleteSpecification); break;
                case DeclareVariableStatement dv:
                    foreach (var d in dv.Declarations)
                        Vars[d.VariableName.Value] = TypedVariable(d.DataType, Eval(d.Value, null));
                    break;
                case DeclareTableVariableStatement dt:
                    Vars[dt.Body.VariableName.Value] = new Variable { Table = NewTable(dt.Body.VariableName.Value, dt.Body.Definition) };
                    break;
                case SetVariableStatement sv:
                    Assign(sv.Variable.Name, sv.AssignmentKind, Eval(sv.Expression, null));
                    S.RowCount = 1;
                    break;
                case IfStatement ifs:
                    if (Pred(ifs.Predicate, null) == true) Exec(ifs.ThenStatement);
                    else if (ifs.ElseStatement != null) Exec(ifs.ElseStatement);
                    break;
                case WhileStatement ws:
                    while (Pred(ws.Predicate, null) == true) Exec(ws.Statement);
                    break;
                case BeginEndBlockStatement be: Run(be.StatementList.Statements); break;
                case ReturnStatement rs: throw new ReturnSignal(rs.Expression == null ? null : Eval(rs.Expression, null));
                case RaiseErrorStatement re:
                    {
                        object msg = Eval(re.FirstParameter, null);
                        int severity = Convert.ToInt32(Eval(re.SecondParameter, null));
                        string text = msg is int n ? "Error " + n : Values.ToStr(msg);
                        var args = re.OptionalParameters.Select(p => Values.ToStr(Eval(p, null))).ToArray();
                        int i = 0;
                        text = System.Text.RegularExpressions.Regex.Replace(text, "%[sdi]", m => i < args.Length ? args[i++] : m.Value);
                        // Severity 10 or lower is dropped silently, where SQL Server sends it to
                        // the client as an informational message. The error number is always
                        // 50000, even when the first argument is a message id, which SQL Server
                        // would report as that number.
                        if (severity > 10) throw new SqlError(text, 50000, severity);
                        break;
                    }
                case CreateTableStatement ct:
                    {
                        string name = ct.SchemaObjectName.BaseIdentifier.Value;
                        var t = NewTable(name, ct.Definition);
                        // A name starting with ## also goes to the session, unlike SQL Server,
                        // where such a table is global to all sessions. An existing table of the
                        // same name is silently replaced, where SQL Server raises error 2714.
                        if (name.StartsWith("#")) S.TempTables[name] = t; else E.Tables[name] = t;
                        break;
                    }
                case DropTableStatement dr:
                    foreach (var o in dr.Objects)
                    {
                        string name = o.BaseIdentifier.Value;
                        bool removed = name.StartsWith("#") ? S.TempTables.Remove(name) : E.Tables.Remove(name);
                        if (!removed && !dr.IsIfExists) throw new SqlError($"Cannot drop the table '{name}', because it does not exist.", 3701, 11);
                    }
                    break;
                case ExecuteStatement ex: ExecExecute(ex.ExecuteSpecification, Out); break;
                // CREATE on an existing procedure or function name replaces it here, where SQL
                // Server rejects a plain CREATE of a name that already exists.
                case ProcedureStatementBody p: E.Procedures[p.ProcedureReference.Name.BaseIdentifier.Value] = p; break;
                case FunctionStatementBody f: E.Functions[f.Name.BaseIdentifier.Value] = f; break;
                case CreateLoginStatement cl:
                    E.Logins[cl.Name.Value] = ((PasswordCreateLoginSource)cl.Source).Password is StringLiteral pw ? pw.Value : "";
                    break;
                // These statements do nothing, so PRINT sends no message and ROLLBACK does not
                // undo any earlier change, unlike SQL Server.
                case PrintStatement:
                case BeginTransactionStatement:
                case CommitTransactionStatement:
                case RollbackTransactionStatement:
                case PredicateSetStatement:
                case SetTransactionIsolationLevelStatement:
                    break;
                default:
                    throw new SqlError("Инструкция не поддерживается заглушкой SQL Server: " + st.GetType().Name);
            }
        }

        void Assign(string name, AssignmentKind kind, object value)
        {
            if (!Vars.TryGetValue(name, out var v)) throw new SqlError($"Must declare the scalar variable \"{name}\".", 137, 15);
            if (kind == AssignmentKind.AddEquals) value = Values.Arithmetic(BinaryExpressionType.Add, v.Value, value);
            else if (kind == AssignmentKind.SubtractEquals) value = Values.Arithmetic(BinaryExpressionType.Subtract, v.Value, value);
            v.Value = Values.Convert(value, v.Type, v.Scale);
        }

        /// <summary>Переменная объявленного типа с приведенным к нему значением</summary>
        static Variable TypedVariable(DataTypeReference dataType, object value)
        {
            var (type, scale) = Values.FromDataType(dataType);
            return new Variable { Type = type, Scale = scale, Value = Values.Convert(value, type, scale) };
        }

        Table NewTable(string name, TableDefinition def)
        {
            var t = new Table { Name = name };
            foreach (var cd in def.ColumnDefinitions)
            {
                var (type, scale) = cd.DataType == null ? (SqlType.String, -1) : Values.FromDataType(cd.DataType);
                t.Columns.Add(new Column { Name = cd.ColumnIdentifier.Value, Type = type, Scale = scale, Identity = cd.IdentityOptions != null, Default = cd.DefaultConstraint?.Expression });
                // Only the seed is read. Each new identity value is one more than the last,
                // whatever increment the definition gives, unlike SQL Server.
                if (cd.IdentityOptions?.IdentitySeed != null) t.NextIdentity = Convert.ToInt32(Eval(cd.IdentityOptions.IdentitySeed, null));
            }
            return t;
        }

        Table FindTable(string name)
        {
            if (name.StartsWith("@"))
                return Vars.TryGetValue(name, out var v) && v.Table != null ? v.Table : throw new SqlError($"Must declare the table variable \"{name}\".", 1087, 15);
            if (name.StartsWith("#"))
                return S.TempTables.TryGetValue(name, out var tt) ? tt : throw new SqlError($"Invalid object name '{name}'.", 208);
            return E.Tables.TryGetValue(name, out var t) ? t : throw new SqlError($"Invalid object name '{name}'.", 208);
        }

        static string TargetName(TableReference target) => target switch
        {
            NamedTableReference n => n.SchemaObject.BaseIdentifier.Value,
            VariableTableReference v => v.Variable.Name,
            _ => throw new SqlError("Неподдерживаемая цель изменения: " + target.GetType().Name)
        };

        void ExecSelect(SelectStatement sel)
        {
            var rs = Query(sel.QueryExpression, null);
            if (rs != null) Out.Add(rs); // null - присваивание переменным
        }

        void ExecInsert(InsertSpecification spec)
        {
            var table = FindTable(TargetName(spec.Target));
            var cols = spec.Columns.Count > 0
                ? spec.Columns.Select(c => ColumnIndex(table, c.MultiPartIdentifier.Identifiers.Last().Value)).ToList()
                : Enumerable.Range(0, table.Columns.Count).Where(i => !table.Columns[i].Identity).ToList();
            List<object[]> source;
            switch (spec.InsertSource)
            {
                case ValuesInsertSource vs:
                    source = vs.RowValues.Select(r => r.ColumnValues.Select(v => v is DefaultLiteral ? null : Eval(v, null)).ToArray()).ToList();
                    break;
                case SelectInsertSource ss:
                    source = Query(ss.Select, null).Rows;
                    break;
                default: throw new SqlError("Неподдерживаемый источник INSERT");
            }
            foreach (var values in source)
            {
                if (values.Length != cols.Count) throw new SqlError("There are fewer columns in the INSERT statement than values specified in the VALUES clause.", 109);
                var row = new object[table.Columns.Count];
                for (int i = 0; i < row.Length; i++)
                {
                    Column c = table.Columns[i];
                    int k = cols.IndexOf(i);
                    // An identity column listed explicitly takes the given value with no
                    // IDENTITY_INSERT check, where SQL Server raises error 544 unless
                    // IDENTITY_INSERT is on.
                    if (k >= 0) row[i] = Values.Convert(values[k], c.Type, c.Scale);
                    else if (c.Identity) row[i] = Values.Convert(table.NextIdentity++, c.Type);
                    else if (c.Default != null) row[i] = Values.Convert(Eval(c.Default, null), c.Type, c.Scale);
                }
                table.Rows.Add(row);
            }
            S.RowCount = source.Count;
        }

        static int ColumnIndex(Table t, string name)
        {
            int i = t.IndexOf(name);
            return i >= 0 ? i : throw new SqlError($"Invalid column name '{name}'.", 207);
        }

        /// <summary>Строки изменяемой таблицы вместе с контекстом (для UPDATE/DELETE с FROM и JOIN)</summary>
        List<(object[] Row, Ctx Ctx)> TargetRows(TableReference target, FromClause from, WhereClause where)
        {
            string name = TargetName(target);
            List<Ctx> rows;
            if (from == null)
            {
                var t = FindTable(name);
                rows = t.Rows.Select(r => new Ctx(new[] { new Frame(name, t.Name, t.Columns, r) }, null)).ToList();
            }
            else
                rows = From(from, null).Rows.Select(f => new Ctx(f, null)).ToList();
            var result = new List<(object[], Ctx)>();
            foreach (var ctx in rows)
            {
                if (where != null && Pred(where.SearchCondition, ctx) != true) continue;
                var frame = ctx.Frames.FirstOrDefault(f => f.Is(name)) ?? throw new SqlError($"Invalid object name '{name}'.", 208);
                if (frame.Row != null && !result.Any(r => ReferenceEquals(r.Item1, frame.Row))) result.Add((frame.Row, ctx));
            }
            return result;
        }

        void ExecUpdate(UpdateSpecification spec)
        {
            var table = FindTable(spec.FromClause == null ? TargetName(spec.Target) : ResolveAlias(spec.Target, spec.FromClause));
            var rows = TargetRows(spec.Target, spec.FromClause, spec.WhereClause);
            foreach (var (row, ctx) in rows)
            {
                var changes = new List<(int, object)>();
                foreach (AssignmentSetClause set in spec.SetClauses)
                {
                    object value = Eval(set.NewValue, ctx);
                    if (set.Column == null) { Assign(set.Variable.Name, set.AssignmentKind, value); continue; }
                    int i = ColumnIndex(table, set.Column.MultiPartIdentifier.Identifiers.Last().Value);
                    // Only += combines with the old column value. Other compound operators such as
                    // -= store the right-hand value itself, unlike SQL Server.
                    if (set.AssignmentKind == AssignmentKind.AddEquals) value = Values.Arithmetic(BinaryExpressionType.Add, row[i], value);
                    changes.Add((i, Values.Convert(value, table.Columns[i].Type, table.Columns[i].Scale)));
                }
                foreach (var (i, v) in changes) row[i] = v;
            }
            S.RowCount = rows.Count;
        }

        /// <summary>Имя таблицы, на которую указывает псевдоним цели UPDATE/DELETE во FROM</summary>
        string ResolveAlias(TableReference target, FromClause from)
        {
            string name = TargetName(target);
            foreach (var tr in Flatten(from.TableReferences))
                if (tr is NamedTableReference n && string.Equals(n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase))
                    return n.SchemaObject.BaseIdentifier.Value;
                else if (tr is VariableTableReference v && string.Equals(v.Alias?.Value ?? v.Variable.Name, name, StringComparison.OrdinalIgnoreCase))
                    return v.Variable.Name;
            return name;
        }

        static IEnumerable<TableReference> Flatten(IEnumerable<TableReference> refs)
        {
            foreach (var r in refs)
                if (r is JoinTableReference j)
                {
                    foreach (var x in Flatten(new[] { j.FirstTableReference, j.SecondTableReference })) yield return x;
                }
                else yield return r;
        }

        void ExecDelete(DeleteSpecification spec)
        {
            var table = FindTable(spec.FromClause == null ? TargetName(spec.Target) : ResolveAlias(spec.Target, spec.FromClause));
            var rows = TargetRows(spec.Target, spec.FromClause, spec.WhereClause);
            var doomed = new HashSet<object[]>(rows.Select(r => r.Row), ReferenceEqualityComparer.Instance);
            table.Rows.RemoveAll(doomed.Contains);
            S.RowCount = rows.Count;
        }

        void ExecExecute(ExecuteSpecification spec, List<ResultSet> output)
        {
            switch (spec.ExecutableEntity)
            {
                case ExecutableStringList sl:
                    string sql = string.Concat(sl.Strings.Select(s => Values.ToStr(Eval(s, null))));
                    new Runner(S, output).Run(Engine.Parse(sql));
                    break;
                case ExecutableProcedureReference pr:
                    string name = pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
                    object ret = CallProcedure(name, pr.Parameters, output);
                    if (spec.Variable != null) Assign(spec.Variable.Name, AssignmentKind.Equals, ret ?? 0);
                    break;
            }
        }

        object CallProcedure(string name, IList<ExecuteParameter> args, List<ResultSet> output)
        {
            if (!E.Procedures.TryGetValue(name, out var proc))
                throw new SqlError($"Could not find stored procedure '{name}'.", 2812);
            var runner = new Runner(S, output);
            var outputs = new List<(string, string)>();
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                var p = proc.Parameters[i];
                var arg = args.FirstOrDefault(a => a.Variable != null && string.Equals(a.Variable.Name, p.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                    ?? (i < args.Count && args[i].Variable == null ? args[i] : null);
                // A parameter with neither an argument nor a default raises no error here, where
                // SQL Server reports error 201 for a parameter that was not supplied.
                runner.Vars[p.VariableName.Value] = TypedVariable(p.DataType,
                    Eval(arg != null && arg.ParameterValue is not DefaultLiteral ? arg.ParameterValue : p.Value, null));
                if (arg != null && arg.IsOutput && arg.ParameterValue is VariableReference vr) outputs.Add((p.VariableName.Value, vr.Name));
            }
            object ret = 0;
            try { runner.Run(proc.StatementList.Statements); }
            catch (ReturnSignal r) { ret = r.Value; }
            foreach (var (inner, outer) in outputs) Assign(outer, AssignmentKind.Equals, runner.Vars[inner].Value);
            return ret;
        }

        /// <summary>Вызов пользовательской функции: скалярной или табличной</summary>
        object CallFunction(FunctionStatementBody f, IList<ScalarExpression> args, Ctx ctx, out Table table)
        {
            table = null;
            var runner = new Runner(S, new List<ResultSet>());
            for (int i = 0; i < f.Parameters.Count; i++)
            {
                var p = f.Parameters[i];
                runner.Vars[p.VariableName.Value] = TypedVariable(p.DataType,
                    i < args.Count && args[i] is not DefaultLiteral ? Eval(args[i], ctx) : Eval(p.Value, null));
            }
            switch (f.ReturnType)
            {
                case SelectFunctionReturnType inline:
                    var rs = runner.Query(inline.SelectStatement.QueryExpression, null);
                    table = new Table { Name = f.Name.BaseIdentifier.Value, Columns = rs.Columns, Rows = rs.Rows };
                    return null;
                case TableValuedFunctionReturnType tv:
                    runner.Vars[tv.DeclareTableVariableBody.VariableName.Value] = new Variable { Table = table = runner.NewTable(f.Name.BaseIdentifier.Value, tv.DeclareTableVariableBody.Definition) };
                    try { runner.Run(f.StatementList.Statements); } catch (ReturnSignal) { }
                    return null;
                default:
                    var (rtype, rscale) = Values.FromDataType(((ScalarFunctionReturnType)f.ReturnType).DataType);
                    try { runner.Run(f.StatementList.Statements); }
                    catch (ReturnSignal r) { return Values.Convert(r.Value, rtype, rscale); }
                    return null;
            }
        }
    }
}
