// Заглушка Microsoft SQL Server: значения T-SQL (типы, преобразования, сравнение, арифметика).
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    public enum SqlType { Int, BigInt, Bit, Decimal, Float, DateTime, Guid, String }

    public class Column
    {
        public string Name;
        public SqlType Type;
        public int Scale = -1;
        public bool Identity;
        public ScalarExpression Default;
        public Column Copy(string name = null) => new Column { Name = name ?? Name, Type = Type, Scale = Scale };
    }

    public class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    public class Table : ResultSet
    {
        public string Name;
        public int NextIdentity = 1;
        public int IndexOf(string name) => Columns.FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public class SqlError : Exception
    {
        public int Number = 50000;
        public int Class = 16;
        public SqlError(string message, int number = 50000, int severity = 16) : base(message) { Number = number; Class = severity; }
    }

    public static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] DateFormats = { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-ddTHH:mm:ss.fff", "yyyyMMdd HH:mm:ss", "dd.MM.yyyy", "dd.MM.yyyy HH:mm:ss", "yyyy.MM.dd", "MM/dd/yyyy" };

        public static SqlType TypeOf(object v) => v switch
        {
            int => SqlType.Int,
            long => SqlType.BigInt,
            bool => SqlType.Bit,
            decimal => SqlType.Decimal,
            double => SqlType.Float,
            DateTime => SqlType.DateTime,
            Guid => SqlType.Guid,
            _ => SqlType.String
        };

        public static (SqlType, int) FromDataType(DataTypeReference dt)
        {
            if (dt is not SqlDataTypeReference sdt) return (SqlType.String, -1);
            switch (sdt.SqlDataTypeOption)
            {
                case SqlDataTypeOption.Int: case SqlDataTypeOption.SmallInt: case SqlDataTypeOption.TinyInt: return (SqlType.Int, -1);
                case SqlDataTypeOption.BigInt: return (SqlType.BigInt, -1);
                case SqlDataTypeOption.Bit: return (SqlType.Bit, -1);
                case SqlDataTypeOption.Money: case SqlDataTypeOption.SmallMoney: return (SqlType.Decimal, 4);
                case SqlDataTypeOption.Decimal: case SqlDataTypeOption.Numeric:
                    return (SqlType.Decimal, sdt.Parameters.Count > 1 ? int.Parse(sdt.Parameters[1].Value) : 0);
                case SqlDataTypeOption.Float: case SqlDataTypeOption.Real: return (SqlType.Float, -1);
                // Date and smalldatetime keep the full date and time here; SQL Server drops the
                // time for date and rounds smalldatetime to the minute.
                case SqlDataTypeOption.DateTime: case SqlDataTypeOption.SmallDateTime: case SqlDataTypeOption.Date:
                case SqlDataTypeOption.DateTime2: return (SqlType.DateTime, -1);
                case SqlDataTypeOption.UniqueIdentifier: return (SqlType.Guid, -1);
                // Character types land here with their length ignored, so CAST('abcdef' AS
                // varchar(3)) keeps all six characters where SQL Server cuts it to 'abc'.
                default: return (SqlType.String, -1);
            }
        }

        public static int ScaleOf(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;

        public static DateTime ParseDate(string s)
        {
            s = s.Trim();
            if (DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out var d)) return d;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)) return d;
            throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
        }

        static decimal ParseNumber(string s)
        {
            if (decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d)) return d;
            throw new SqlError($"Conversion failed when converting the varchar value '{s}' to a numeric data type.", 245);
        }

        public static object Convert(object v, SqlType type, int scale = -1, int style = 0)
        {
            if (v == null || v is DBNull) return null;
            switch (type)
            {
                case SqlType.String: return ToStr(v, style);
                case SqlType.Int:
                    // A string with a fraction such as '1.5' truncates to 1 here, where SQL Server
                    // raises a conversion error.
                    return v switch { int i => i, bool b => b ? 1 : 0, string s => (int)decimal.Truncate(ParseNumber(s)), DateTime d => (d - new DateTime(1900, 1, 1)).Days, _ => (int)decimal.Truncate(ToDecimal(v)) };
                case SqlType.BigInt:
                    return v switch { long l => l, bool b => b ? 1L : 0L, string s => (long)decimal.Truncate(ParseNumber(s)), _ => (long)decimal.Truncate(ToDecimal(v)) };
                case SqlType.Bit:
                    return v switch { bool b => b, string s => s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || (!s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) && ParseNumber(s) != 0), _ => ToDecimal(v) != 0 };
                case SqlType.Decimal:
                    decimal m = v is string ds ? ParseNumber(ds) : ToDecimal(v);
                    return scale >= 0 ? decimal.Parse(Math.Round(m, scale, MidpointRounding.AwayFromZero).ToString("F" + scale, Inv), Inv) : m;
                case SqlType.Float: return v is string fs ? (double)ParseNumber(fs) : (double)ToDecimal(v);
                case SqlType.DateTime:
                    return v switch { DateTime d => d, string s => style == 104 ? DateTime.ParseExact(s.Trim(), "dd.MM.yyyy", Inv) : ParseDate(s), _ => new DateTime(1900, 1, 1).AddDays((double)ToDecimal(v)) };
                case SqlType.Guid: return v is Guid g ? g : Guid.Parse(ToStr(v));
            }
            return v;
        }

        public static decimal ToDecimal(object v) => v switch
        {
            int i => i,
            long l => l,
            decimal d => d,
            double f => (decimal)f,
            bool b => b ? 1 : 0,
            string s => ParseNumber(s),
            _ => throw new SqlError($"Cannot convert {v.GetType().Name} to a number.", 8114)
        };

        public static string ToStr(object v, int style = 0)
        {
            switch (v)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b ? "1" : "0";
                case decimal d: return d.ToString(Inv);
                case double f: return f.ToString("G15", Inv);
                case Guid g: return g.ToString().ToUpperInvariant();
                case DateTime d:
                    return style switch
                    {
                        112 => d.ToString("yyyyMMdd", Inv),
                        104 => d.ToString("dd.MM.yyyy", Inv),
                        103 => d.ToString("dd/MM/yyyy", Inv),
                        101 => d.ToString("MM/dd/yyyy", Inv),
                        23 => d.ToString("yyyy-MM-dd", Inv),
                        120 => d.ToString("yyyy-MM-dd HH:mm:ss", Inv),
                        121 => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv),
                        _ => d.ToString("MMM dd yyyy h:mmtt", Inv)
                    };
                default: return System.Convert.ToString(v, Inv);
            }
        }

        static bool IsNumeric(object v) => v is int || v is long || v is decimal || v is double || v is bool;

        /// <summary>Сравнение по правилам SQL: строки без учета регистра и хвостовых пробелов; null - не сравнимо</summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            if (a is string sa && b is string sb)
                return string.Compare(sa.TrimEnd(), sb.TrimEnd(), StringComparison.OrdinalIgnoreCase);
            if (a is DateTime || b is DateTime)
                return ((DateTime)Convert(a, SqlType.DateTime)).CompareTo((DateTime)Convert(b, SqlType.DateTime));
            // GUIDs are ordered by their upper-case text here, while SQL Server orders
            // uniqueidentifier values by byte groups starting from the last six bytes.
            if (a is Guid || b is Guid)
                return string.Compare(ToStr(Convert(a, SqlType.Guid)), ToStr(Convert(b, SqlType.Guid)), StringComparison.Ordinal);
            if (a is double || b is double)
                return ((double)Convert(a, SqlType.Float)).CompareTo((double)Convert(b, SqlType.Float));
            return ToDecimal(a).CompareTo(ToDecimal(b));
        }

        public static object Arithmetic(BinaryExpressionType op, object a, object b)
        {
            if (a == null || b == null) return null;
            if (op == BinaryExpressionType.Add && (a is string && !IsNumeric(b) || b is string && !IsNumeric(a)) && !(a is DateTime) && !(b is DateTime))
                return ToStr(a) + ToStr(b);
            if (a is DateTime da && op is BinaryExpressionType.Add or BinaryExpressionType.Subtract)
                return da.AddDays((double)ToDecimal(b) * (op == BinaryExpressionType.Add ? 1 : -1));
            SqlType t = (SqlType)Math.Max((int)Rank(a), (int)Rank(b));
            if (t == SqlType.Float)
            {
                double x = (double)Convert(a, SqlType.Float), y = (double)Convert(b, SqlType.Float);
                return op switch
                {
                    BinaryExpressionType.Add => x + y,
                    BinaryExpressionType.Subtract => x - y,
                    BinaryExpressionType.Multiply => x * y,
                    BinaryExpressionType.Divide => y == 0 ? throw DivideByZero() : x / y,
                    _ => x % y
                };
            }
            decimal p = ToDecimal(a), q = ToDecimal(b);
            decimal r;
            switch (op)
            {
                case BinaryExpressionType.Add: r = p + q; break;
                case BinaryExpressionType.Subtract: r = p - q; break;
                case BinaryExpressionType.Multiply: r = p * q; break;
                case BinaryExpressionType.Divide:
                    if (q == 0) throw DivideByZero();
                    // Decimal division keeps the full precision of the .NET decimal type instead
                    // of following SQL Server's rules for the result scale.
                    r = t == SqlType.Decimal ? p / q : decimal.Truncate(p / q);
                    break;
                case BinaryExpressionType.Modulo: r = p % q; break;
                default: throw new SqlError("Неподдерживаемая операция " + op);
            }
            // A result outside the int or bigint range raises the OverflowException of the .NET
            // cast, not a SqlError like SQL Server's arithmetic overflow error.
            return t switch { SqlType.Int => (object)(int)r, SqlType.BigInt => (long)r, _ => r };
        }

        static SqlError DivideByZero() => new SqlError("Divide by zero error encountered.", 8134);

        // порядок: Int < BigInt < Decimal < Float; строки считаются числом
        static SqlType Rank(object v) => v switch
        {
            int or bool => SqlType.Int,
            long => SqlType.BigInt,
            double => SqlType.Float,
            string s => s.Contains('.') || s.Contains('e') || s.Contains('E') ? SqlType.Decimal : SqlType.Int,
            _ => SqlType.Decimal
        };
    }
}
