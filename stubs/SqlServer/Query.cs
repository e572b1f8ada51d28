// Заглушка Microsoft SQL Server: выборки (FROM/JOIN, WHERE, GROUP BY, ORDER BY, TOP, UNION) и выражения T-SQL.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    public class Frame
    {
        public string Alias, Name;
        public List<Column> Columns;
        public object[] Row;
        public Frame(string alias, string name, List<Column> columns, object[] row) { Alias = alias; Name = name; Columns = columns; Row = row; }
        public bool Is(string name) => string.Equals(Alias, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);
    }

    public class Ctx
    {
        public Frame[] Frames;
        public Ctx Outer;
        public List<Ctx> Group;
        public Ctx(Frame[] frames, Ctx outer) { Frames = frames; Outer = outer; }
    }

    public class RowSet
    {
        public Frame[] Shape;
        public List<Frame[]> Rows = new List<Frame[]>();
    }

    public partial class Runner
    {
        /// <summary>
        /// Only COUNT, MAX and SUM count as aggregates here; MIN, AVG and other SQL Server
        /// aggregates reach the unrecognized built-in function error in Call.
        /// </summary>
        static readonly HashSet<string> Aggregates = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "count", "max", "sum" };

        // ---------- FROM ----------

        RowSet From(FromClause from, Ctx outer)
        {
            var result = new RowSet { Shape = new Frame[0] };
            result.Rows.Add(new Frame[0]);
            if (from == null) return result;
            foreach (var tr in from.TableReferences)
            {
                var next = Source(tr, outer);
                var combined = new RowSet { Shape = result.Shape.Concat(next.Shape).ToArray() };
                foreach (var l in result.Rows)
                    foreach (var r in next.Rows)
                        combined.Rows.Add(l.Concat(r).ToArray());
                result = combined;
            }
            return result;
        }

        RowSet TableRows(Table t, string alias)
        {
            var rs = new RowSet { Shape = new[] { new Frame(alias, t.Name, t.Columns, null) } };
            foreach (var row in t.Rows) rs.Rows.Add(new[] { new Frame(alias, t.Name, t.Columns, row) });
            return rs;
        }

        RowSet Source(TableReference tr, Ctx outer)
        {
            switch (tr)
            {
                case NamedTableReference n:
                    return TableRows(FindTable(n.SchemaObject.BaseIdentifier.Value), n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value);
                case VariableTableReference v:
                    return TableRows(FindTable(v.Variable.Name), v.Alias?.Value ?? v.Variable.Name);
                case QueryDerivedTable q:
                    var qrs = Query(q.QueryExpression, outer);
                    return TableRows(new Table { Name = q.Alias.Value, Columns = qrs.Columns, Rows = qrs.Rows }, q.Alias.Value);
                case SchemaObjectFunctionTableReference f:
                    string fname = f.SchemaObject.BaseIdentifier.Value;
                    if (!E.Functions.TryGetValue(fname, out var fn)) throw new SqlError($"Invalid object name '{fname}'.", 208);
                    CallFunction(fn, f.Parameters, outer, out Table ft);
                    return TableRows(ft, f.Alias?.Value ?? fname);
                case JoinParenthesisTableReference jp:
                    return Source(jp.Join, outer);
                case QualifiedJoin qj:
                    {
                        var left = Source(qj.FirstTableReference, outer);
                        var right = Source(qj.SecondTableReference, outer);
                        var rs = new RowSet { Shape = left.Shape.Concat(right.Shape).ToArray() };
                        var nullRight = right.Shape.Select(f => new Frame(f.Alias, f.Name, f.Columns, null)).ToArray();
                        foreach (var l in left.Rows)
                        {
                            bool matched = false;
                            foreach (var r in right.Rows)
                            {
                                var row = l.Concat(r).ToArray();
                                if (Pred(qj.SearchCondition, new Ctx(row, outer)) == true) { rs.Rows.Add(row); matched = true; }
                            }
                            // Only LEFT OUTER keeps unmatched left rows; RIGHT and FULL OUTER
                            // joins act as inner joins here, unlike SQL Server.
                            if (!matched && qj.QualifiedJoinType == QualifiedJoinType.LeftOuter)
                                rs.Rows.Add(l.Concat(nullRight).ToArray());
                        }
                        return rs;
                    }
            }
            // CROSS JOIN, APPLY and other source kinds not matched above end here, though SQL
            // Server runs them.
            throw new SqlError("Неподдерживаемый источник FROM: " + tr.GetType().Name);
        }

        // ---------- SELECT ----------

        /// <summary>Выполняет запрос; null - если запрос только присваивает значения переменным</summary>
        public ResultSet Query(QueryExpression qe, Ctx outer)
        {
            switch (qe)
            {
                case QueryParenthesisExpression p: return Query(p.QueryExpression, outer);
                case BinaryQueryExpression b:
                    {
                        var l = Query(b.FirstQueryExpression, outer);
                        var r = Query(b.SecondQueryExpression, outer);
                        // Column types come from the left query only, and duplicates are found by
                        // upper-cased text, so 1 and 1.0 stay two rows where SQL Server would
                        // merge them.
                        var rs = new ResultSet { Columns = l.Columns };
                        var key = new Func<object[], string>(row => string.Join("\u0001", row.Select(v => Values.ToStr(v)?.ToUpperInvariant() ?? "\u0002")));
                        if (b.BinaryQueryExpressionType != BinaryQueryExpressionType.Union) throw new SqlError("Поддерживается только UNION");
                        rs.Rows = l.Rows.Concat(r.Rows).ToList();
                        if (!b.All) rs.Rows = rs.Rows.GroupBy(key).Select(g => g.First()).ToList();
                        if (b.OrderByClause != null)
                            rs.Rows = Order(rs.Rows.Select(x => (x, (Ctx)null)).ToList(), b.OrderByClause, rs.Columns).Select(x => x.Item1).ToList();
                        return rs;
                    }
                case QuerySpecification q: return Select(q, outer);
            }
            throw new SqlError("Неподдерживаемый запрос: " + qe.GetType().Name);
        }

        ResultSet Select(QuerySpecification q, Ctx outer)
        {
            var from = From(q.FromClause, outer);
            var rows = from.Rows.Select(f => new Ctx(f, outer)).Where(c => q.WhereClause == null || Pred(q.WhereClause.SearchCondition, c) == true).ToList();
            var shape = new Ctx(from.Shape, outer);

            bool grouped = q.GroupByClause != null || q.SelectElements.Any(e => HasAggregate(e));
            if (grouped)
            {
                var keys = q.GroupByClause?.GroupingSpecifications.Cast<ExpressionGroupingSpecification>().Select(g => g.Expression).ToList() ?? new List<ScalarExpression>();
                var groups = rows.GroupBy(c => string.Join("\u0001", keys.Select(k => Values.ToStr(Eval(k, c))?.ToUpperInvariant() ?? "\u0002")))
                    .Select(g => new Ctx(g.First().Frames, outer) { Group = g.ToList() }).ToList();
                if (groups.Count == 0 && keys.Count == 0) groups.Add(new Ctx(shape.Frames, outer) { Group = new List<Ctx>() });
                rows = groups.Where(g => q.HavingClause == null || Pred(q.HavingClause.SearchCondition, g) == true).ToList();
                shape.Group = new List<Ctx>();
            }

            if (q.SelectElements.All(e => e is SelectSetVariable))
            {
                var ordered = q.OrderByClause == null ? rows : Order(rows.Select(c => ((object[])null, c)).ToList(), q.OrderByClause, null).Select(x => x.Item2).ToList();
                foreach (var c in ordered)
                    foreach (SelectSetVariable sv in q.SelectElements)
                        Assign(sv.Variable.Name, sv.AssignmentKind, Eval(sv.Expression, c));
                S.RowCount = ordered.Count;
                return null;
            }

            var rs = new ResultSet();
            foreach (var e in q.SelectElements)
            {
                if (e is SelectStarExpression star)
                    foreach (var f in StarFrames(star, shape))
                        rs.Columns.AddRange(f.Columns.Select(c => c.Copy()));
                else if (e is SelectScalarExpression se)
                {
                    var col = new Column { Name = se.ColumnName?.Value ?? (se.Expression as ColumnReferenceExpression)?.MultiPartIdentifier.Identifiers.Last().Value ?? "" };
                    var t = StaticType(se.Expression, shape);
                    col.Type = t?.Item1 ?? SqlType.String;
                    col.Scale = t?.Item2 ?? -1;
                    if (t == null) col.Scale = -2; // тип определить по значениям
                    rs.Columns.Add(col);
                }
            }
            var output = new List<(object[], Ctx)>();
            foreach (var c in rows)
            {
                var values = new List<object>();
                foreach (var e in q.SelectElements)
                {
                    if (e is SelectStarExpression star)
                        foreach (var f in StarFrames(star, c))
                            values.AddRange(f.Row ?? new object[f.Columns.Count]);
                    else if (e is SelectScalarExpression se)
                        values.Add(Eval(se.Expression, c));
                }
                output.Add((values.ToArray(), c));
            }
            // A column not typed statically takes the type of its first non-null value, or string
            // if all are null; SQL Server types it from the expression.
            for (int i = 0; i < rs.Columns.Count; i++)
                if (rs.Columns[i].Scale == -2)
                {
                    var sample = output.Select(o => o.Item1[i]).FirstOrDefault(v => v != null);
                    rs.Columns[i].Type = sample == null ? SqlType.String : Values.TypeOf(sample);
                    rs.Columns[i].Scale = -1;
                }
            if (q.UniqueRowFilter == UniqueRowFilter.Distinct)
                output = output.GroupBy(o => string.Join("\u0001", o.Item1.Select(v => Values.ToStr(v)?.ToUpperInvariant() ?? "\u0002"))).Select(g => g.First()).ToList();
            if (q.OrderByClause != null) output = Order(output, q.OrderByClause, rs.Columns);
            // TOP PERCENT and WITH TIES are ignored: the value is always taken as a plain row
            // count.
            if (q.TopRowFilter != null)
                output = output.Take(Convert.ToInt32(Eval(q.TopRowFilter.Expression, null))).ToList();
            rs.Rows = output.Select(o => o.Item1).ToList();
            S.RowCount = rs.Rows.Count;
            return rs;
        }

        static IEnumerable<Frame> StarFrames(SelectStarExpression star, Ctx c)
        {
            if (star.Qualifier == null) return c.Frames;
            string q = star.Qualifier.Identifiers.Last().Value;
            return c.Frames.Where(f => f.Is(q));
        }

        List<(object[], Ctx)> Order(List<(object[], Ctx)> rows, OrderByClause order, List<Column> columns)
        {
            var keyed = rows.Select(r => (r, order.OrderByElements.Select(o => OrderKey(o.Expression, r.Item1, r.Item2, columns)).ToArray())).ToList();
            var comparer = Comparer<object[]>.Create((a, b) =>
            {
                for (int i = 0; i < a.Length; i++)
                {
                    int c = a[i] == null ? (b[i] == null ? 0 : -1) : b[i] == null ? 1 : Values.Compare(a[i], b[i]) ?? 0;
                    if (order.OrderByElements[i].SortOrder == SortOrder.Descending) c = -c;
                    if (c != 0) return c;
                }
                return 0;
            });
            return keyed.OrderBy(k => k.Item2, comparer).Select(k => k.r).ToList();
        }

        object OrderKey(ScalarExpression e, object[] row, Ctx ctx, List<Column> columns)
        {
            if (columns != null && row != null)
            {
                if (e is IntegerLiteral lit) return row[int.Parse(lit.Value) - 1];
                if (e is ColumnReferenceExpression cr && cr.MultiPartIdentifier.Count == 1)
                {
                    int i = columns.FindIndex(c => string.Equals(c.Name, cr.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0 && (ctx == null || !TryResolve(cr.MultiPartIdentifier, ctx, out _, out _))) return row[i];
                }
            }
            return Eval(e, ctx);
        }

        static bool HasAggregate(TSqlFragment f)
        {
            var v = new AggregateFinder();
            f.Accept(v);
            return v.Found;
        }

        class AggregateFinder : TSqlFragmentVisitor
        {
            public bool Found;
            public override void ExplicitVisit(ScalarSubquery node) { }
            public override void Visit(FunctionCall node) { if (node.CallTarget == null && Aggregates.Contains(node.FunctionName.Value)) Found = true; }
        }

        (SqlType, int)? StaticType(ScalarExpression e, Ctx shape)
        {
            switch (e)
            {
                case ColumnReferenceExpression cr when cr.ColumnType != ColumnType.Wildcard:
                    if (TryResolve(cr.MultiPartIdentifier, shape, out var f, out int i)) return (f.Columns[i].Type, f.Columns[i].Scale);
                    return null;
                case CastCall c: return Values.FromDataType(c.DataType);
                case ConvertCall c: return Values.FromDataType(c.DataType);
                case VariableReference v: return Vars.TryGetValue(v.Name, out var vv) ? (vv.Type, vv.Scale) : null;
                case IntegerLiteral: return (SqlType.Int, -1);
                case StringLiteral: return (SqlType.String, -1);
                case ParenthesisExpression p: return StaticType(p.Expression, shape);
                case ScalarSubquery sq:
                    try
                    {
                        var c = Query(sq.QueryExpression, shape).Columns[0];
                        return (c.Type, c.Scale);
                    }
                    catch (SqlError) { return null; }
                case FunctionCall fc:
                    string n = fc.FunctionName.Value.ToLowerInvariant();
                    if (fc.CallTarget != null || E.Functions.ContainsKey(n))
                        return E.Functions.TryGetValue(n, out var fn) && fn.ReturnType is ScalarFunctionReturnType sr ? Values.FromDataType(sr.DataType) : null;
                    if (n == "count") return (SqlType.Int, -1);
                    if (n is "max" or "sum" or "isnull" && fc.Parameters.Count > 0) return StaticType(fc.Parameters[0], shape);
                    return null;
            }
            return null;
        }

        // ---------- выражения ----------

        bool TryResolve(MultiPartIdentifier id, Ctx ctx, out Frame frame, out int index)
        {
            string col = id.Identifiers.Last().Value;
            string qualifier = id.Count > 1 ? id.Identifiers[id.Count - 2].Value : null;
            // The first frame with a matching column wins, inner contexts before outer ones, so a
            // name found in two joined tables gives no ambiguous column error as in SQL Server.
            for (var c = ctx; c != null; c = c.Outer)
                foreach (var f in c.Frames)
                {
                    if (qualifier != null && !f.Is(qualifier)) continue;
                    int i = f.Columns.FindIndex(x => string.Equals(x.Name, col, StringComparison.OrdinalIgnoreCase));
                    if (i >= 0) { frame = f; index = i; return true; }
                }
            frame = null;
            index = -1;
            return false;
        }

        public object Eval(ScalarExpression e, Ctx ctx)
        {
            switch (e)
            {
                case null: return null;
                case NullLiteral: return null;
                // Integer literals past the int range become long here, and decimal only past the
                // long range; SQL Server types any such literal as numeric.
                case IntegerLiteral i: return long.TryParse(i.Value, out long l) ? (l is >= int.MinValue and <= int.MaxValue ? (int)l : (object)l) : decimal.Parse(i.Value);
                case NumericLiteral n: return decimal.Parse(n.Value, System.Globalization.CultureInfo.InvariantCulture);
                case MoneyLiteral m: return decimal.Parse(m.Value.TrimStart('$'), System.Globalization.CultureInfo.InvariantCulture);
                case RealLiteral r: return double.Parse(r.Value, System.Globalization.CultureInfo.InvariantCulture);
                case StringLiteral s: return s.Value;
                case IdentifierLiteral il: return il.Value;
                case DefaultLiteral: return null;
                case VariableReference v:
                    return Vars.TryGetValue(v.Name, out var vr) ? vr.Value : throw new SqlError($"Must declare the scalar variable \"{v.Name}\".", 137, 15);
                case GlobalVariableExpression g:
                    // Only @@ROWCOUNT is served; @@ERROR, @@IDENTITY and every other global
                    // variable raise an error, which SQL Server would not.
                    switch (g.Name.ToUpperInvariant())
                    {
                        case "@@ROWCOUNT": return S.RowCount;
                        default: throw new SqlError("Неподдерживаемая переменная " + g.Name);
                    }
                case ColumnReferenceExpression cr:
                    if (ctx != null && TryResolve(cr.MultiPartIdentifier, ctx, out var frame, out int idx)) return frame.Row?[idx];
                    throw new SqlError($"Invalid column name '{string.Join(".", cr.MultiPartIdentifier.Identifiers.Select(x => x.Value))}'.", 207);
                case ParenthesisExpression p: return Eval(p.Expression, ctx);
                case UnaryExpression u:
                    object uv = Eval(u.Expression, ctx);
                    // Unary plus and bitwise NOT (~) both return the operand unchanged; SQL Server
                    // inverts the bits for ~.
                    return u.UnaryExpressionType == UnaryExpressionType.Negative ? Values.Arithmetic(BinaryExpressionType.Subtract, 0, uv) : uv;
                case BinaryExpression b: return Values.Arithmetic(b.BinaryExpressionType, Eval(b.FirstExpression, ctx), Eval(b.SecondExpression, ctx));
                case CastCall c:
                    { var (t, sc) = Values.FromDataType(c.DataType); return Values.Convert(Eval(c.Parameter, ctx), t, sc); }
                case ConvertCall c:
                    {
                        var (t, sc) = Values.FromDataType(c.DataType);
                        int style = c.Style == null ? 0 : Convert.ToInt32(Eval(c.Style, ctx));
                        return Values.Convert(Eval(c.Parameter, ctx), t, sc, style);
                    }
                case SearchedCaseExpression sc:
                    foreach (var w in sc.WhenClauses)
                        if (Pred(w.WhenExpression, ctx) == true) return Eval(w.ThenExpression, ctx);
                    return Eval(sc.ElseExpression, ctx);
                case SimpleCaseExpression sc:
                    {
                        object input = Eval(sc.InputExpression, ctx);
                        foreach (var w in sc.WhenClauses)
                            if (Values.Compare(input, Eval(w.WhenExpression, ctx)) == 0) return Eval(w.ThenExpression, ctx);
                        return Eval(sc.ElseExpression, ctx);
                    }
                case ScalarSubquery sq:
                    {
                        var rs = Query(sq.QueryExpression, ctx);
                        // Only the first row's first column is used; SQL Server raises an error
                        // when a scalar subquery returns more than one row.
                        return rs.Rows.Count == 0 ? null : rs.Rows[0][0];
                    }
                case FunctionCall fc: return Call(fc, ctx);
            }
            throw new SqlError("Неподдерживаемое выражение: " + e.GetType().Name);
        }

        object Call(FunctionCall fc, Ctx ctx)
        {
            string name = fc.FunctionName.Value.ToLowerInvariant();
            var args = fc.Parameters;
            if (E.Functions.TryGetValue(name, out var udf))
                return CallFunction(udf, args, ctx, out _);
            if (fc.CallTarget != null) throw new SqlError($"Cannot find either column \"dbo\" or the user-defined function \"{name}\".", 4121);
            object A(int i) => Eval(args[i], ctx);
            string Str(int i) => Values.ToStr(A(i));
            if (Aggregates.Contains(name))
            {
                var group = ctx?.Group ?? throw new SqlError($"Агрегат {name} вне выборки");
                bool star = args.Count == 1 && args[0] is ColumnReferenceExpression { ColumnType: ColumnType.Wildcard };
                if (star) return group.Count;
                var vals = group.Select(g => Eval(args[0], g)).Where(v => v != null).ToList();
                if (fc.UniqueRowFilter == UniqueRowFilter.Distinct)
                    vals = vals.GroupBy(v => Values.ToStr(v).ToUpperInvariant()).Select(g => g.First()).ToList();
                switch (name)
                {
                    case "count": return vals.Count;
                    case "max": return vals.Count == 0 ? null : vals.Aggregate((a, b) => Values.Compare(a, b) >= 0 ? a : b);
                    default: return vals.Count == 0 ? null : vals.Aggregate((a, b) => Values.Arithmetic(BinaryExpressionType.Add, a, b));
                }
            }
            switch (name)
            {
                // The second argument is returned without SQL Server's conversion to the first
                // argument's type, so a null int and '5' give the string '5'.
                case "isnull": return A(0) ?? A(1);
                case "getdate": return DateTime.Now;
                case "newid": return Guid.NewGuid();
                case "suser_sname": return S.Login;
                case "user_id":
                    {
                        string login = args.Count > 0 ? Str(0) : S.Login;
                        return E.Tables.TryGetValue("s_users", out var users)
                            ? users.Rows.Where(r => string.Equals(Values.ToStr(r[users.IndexOf("loginame")]), login, StringComparison.OrdinalIgnoreCase))
                                .Select(r => r[users.IndexOf("uid")]).FirstOrDefault()
                            : null;
                    }
                // TrimStart drops every leading whitespace character, tabs and line breaks
                // included, while SQL Server's one-argument LTRIM removes only leading spaces.
                case "ltrim": return Str(0)?.TrimStart();
                case "substring":
                    {
                        string s = Str(0);
                        if (s == null) return null;
                        // A null start or length becomes 0, so SUBSTRING('abc', NULL, 2) gives 'a'
                        // instead of NULL; a negative length gives '' instead of SQL Server's
                        // error.
                        int start = Convert.ToInt32(A(1)) - 1, len = Convert.ToInt32(A(2));
                        if (start < 0) { len += start; start = 0; }
                        return start >= s.Length || len <= 0 ? "" : s.Substring(start, Math.Min(len, s.Length - start));
                    }
                case "charindex":
                    {
                        string s = Str(1);
                        if (s == null) return null;
                        int start = args.Count > 2 ? Math.Max(Convert.ToInt32(A(2)) - 1, 0) : 0;
                        // The search ignores case regardless of collation, and an empty search
                        // string returns the start position, e.g. 1, where SQL Server returns 0.
                        return start > s.Length ? 0 : s.IndexOf(Str(0), start, StringComparison.OrdinalIgnoreCase) + 1;
                    }
                case "str":
                    {
                        object v = A(0);
                        if (v == null) return null;
                        int len = args.Count > 1 ? Convert.ToInt32(A(1)) : 10, dec = args.Count > 2 ? Convert.ToInt32(A(2)) : 0;
                        string s = Math.Round(Values.ToDecimal(v), dec, MidpointRounding.AwayFromZero).ToString("F" + dec, System.Globalization.CultureInfo.InvariantCulture);
                        return s.Length > len ? new string('*', len) : s.PadLeft(len);
                    }
                case "dateadd":
                    {
                        object d = A(2);
                        if (d == null) return null;
                        var dt = (DateTime)Values.Convert(d, SqlType.DateTime);
                        int n = Convert.ToInt32(A(1));
                        // Date parts not listed, such as quarter, dayofyear, weekday or
                        // millisecond, fall into the day branch and add n days.
                        return DatePart(args[0]) switch
                        {
                            "year" or "yy" or "yyyy" => dt.AddYears(n),
                            "month" or "mm" or "m" => dt.AddMonths(n),
                            "week" or "wk" or "ww" => dt.AddDays(7 * n),
                            "hour" or "hh" => dt.AddHours(n),
                            "minute" or "mi" or "n" => dt.AddMinutes(n),
                            "second" or "ss" or "s" => dt.AddSeconds(n),
                            _ => dt.AddDays(n)
                        };
                    }
            }
            throw new SqlError($"'{name}' is not a recognized built-in function name.", 195, 15);
        }

        static string DatePart(ScalarExpression e) =>
            (e is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : (e as StringLiteral)?.Value ?? "day").ToLowerInvariant();

        // ---------- условия (трехзначная логика) ----------

        bool? Pred(BooleanExpression b, Ctx ctx)
        {
            switch (b)
            {
                case BooleanParenthesisExpression p: return Pred(p.Expression, ctx);
                case BooleanNotExpression n: return !Pred(n.Expression, ctx);
                case BooleanBinaryExpression bb:
                    {
                        bool? l = Pred(bb.FirstExpression, ctx);
                        if (bb.BinaryExpressionType == BooleanBinaryExpressionType.And)
                        {
                            if (l == false) return false;
                            bool? r = Pred(bb.SecondExpression, ctx);
                            return r == false ? false : l == true && r == true ? true : null;
                        }
                        if (l == true) return true;
                        bool? r2 = Pred(bb.SecondExpression, ctx);
                        return r2 == true ? true : l == null || r2 == null ? null : false;
                    }
                case BooleanComparisonExpression c:
                    {
                        int? cmp = Values.Compare(Eval(c.FirstExpression, ctx), Eval(c.SecondExpression, ctx));
                        if (cmp == null) return null;
                        return c.ComparisonType switch
                        {
                            BooleanComparisonType.Equals => cmp == 0,
                            BooleanComparisonType.GreaterThan => cmp > 0,
                            BooleanComparisonType.LessThan => cmp < 0,
                            BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => cmp >= 0,
                            BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => cmp <= 0,
                            _ => cmp != 0
                        };
                    }
                case BooleanIsNullExpression isn: return (Eval(isn.Expression, ctx) == null) != isn.IsNot;
                case ExistsPredicate ex: return Query(ex.Subquery.QueryExpression, ctx).Rows.Count > 0;
                case InPredicate inp:
                    {
                        object v = Eval(inp.Expression, ctx);
                        if (v == null) return null;
                        var list = inp.Subquery != null ? Query(inp.Subquery.QueryExpression, ctx).Rows.Select(r => r[0]) : inp.Values.Select(x => Eval(x, ctx));
                        // A NULL in the list is skipped, so x NOT IN (1, NULL) with x = 2 is true
                        // here, whereas SQL Server yields unknown and filters the row out.
                        bool found = list.Any(x => Values.Compare(v, x) == 0);
                        return found != inp.NotDefined;
                    }
                case BooleanTernaryExpression t:
                    {
                        object v = Eval(t.FirstExpression, ctx);
                        int? lo = Values.Compare(v, Eval(t.SecondExpression, ctx)), hi = Values.Compare(v, Eval(t.ThirdExpression, ctx));
                        if (lo == null || hi == null) return null;
                        bool between = lo >= 0 && hi <= 0;
                        return t.TernaryExpressionType == BooleanTernaryExpressionType.Between ? between : !between;
                    }
            }
            // LIKE, full-text and other condition kinds not matched above end in this error.
            throw new SqlError("Неподдерживаемое условие: " + b.GetType().Name);
        }
    }
}
