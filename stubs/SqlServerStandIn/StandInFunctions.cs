// Stand-in for SQL Server (a test double replacing the real server): T-SQL built-in functions that SQLite
// lacks, registered on each SQLite connection. Not production code.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class StandInFunctions
    {
        /// <summary>how datetime values are stored (text)</summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static void Register(SqliteConnection c)
        {
            // getdate and newid return text here (DateFormat, upper-case guid), where SQL Server
            // returns datetime and uniqueidentifier values.
            c.CreateFunction("getdate", () => DateTime.Now.ToString(DateFormat, Inv), false);
            c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            c.CreateFunction<object, object, object>("charindex", (n, h) => CharIndex(n, h, 1L), true);
            c.CreateFunction<object, object, object, object>("charindex", CharIndex, true);
            c.CreateFunction<object, object>("len", x => Null(x) ? null : (object)(long)Convert.ToString(x, Inv).TrimEnd(' ').Length, true);
            c.CreateFunction<object, object>("tsql_bit", Bit, true);
            c.CreateFunction<object, object>("tsql_datetime", Date, true);
            c.CreateFunction<object, object, object>("tsql_add", Add, true);
        }

        static bool Null(object x)
        {
            return x == null || x is DBNull;
        }

        static object CharIndex(object needle, object haystack, object start)
        {
            if (Null(needle) || Null(haystack) || Null(start))
            {
                return null;
            }
            string n = Convert.ToString(needle, Inv), h = Convert.ToString(haystack, Inv);
            int s = (int)Math.Max(1, Convert.ToInt64(start, Inv)) - 1;
            return n.Length == 0 || s >= h.Length ? 0L : (long)(h.IndexOf(n, s, StringComparison.OrdinalIgnoreCase) + 1);
        }

        /// <summary>convert(bit, x): 'True'/'False' as SQL Server reads them, numbers as 0/1</summary>
        static object Bit(object x)
        {
            if (Null(x))
            {
                return null;
            }
            if (x is string s)
            {
                s = s.Trim();
                if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                if (s.Equals("false", StringComparison.OrdinalIgnoreCase)) return 0L;
                // Text that is neither true, false nor a number passes through unchanged, where
                // SQL Server's convert to bit raises a conversion error.
                if (!double.TryParse(s, NumberStyles.Float, Inv, out double d)) return s;
                x = d;
            }
            return Convert.ToDouble(x, Inv) != 0 ? 1L : 0L;
        }

        /// <summary>datetime text in the one stored format, so that comparisons as text hold</summary>
        static object Date(object x)
        {
            // Unparsable text is returned as it is, where SQL Server raises a conversion error.
            return x is string s && DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out DateTime d) ? d.ToString(DateFormat, Inv) : x;
        }

        /// <summary>T-SQL "+" between operands of unknown type: strings join, numbers add</summary>
        static object Add(object a, object b)
        {
            if (Null(a) || Null(b))
            {
                return null;
            }
            if (a is string || b is string)
            {
                if (a is string && b is string || !double.TryParse(Convert.ToString(a, Inv), NumberStyles.Float, Inv, out double x) || !double.TryParse(Convert.ToString(b, Inv), NumberStyles.Float, Inv, out double y))
                {
                    return Convert.ToString(a, Inv) + Convert.ToString(b, Inv);
                }
                return x + y;
            }
            if (a is long la && b is long lb)
            {
                return la + lb;
            }
            return Convert.ToDouble(a, Inv) + Convert.ToDouble(b, Inv);
        }
    }
}
