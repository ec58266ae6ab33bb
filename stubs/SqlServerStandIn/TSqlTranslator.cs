// Stand-in for SQL Server (a test double replacing the real server): rewrites a T-SQL batch into SQLite's
// dialect, token by token. It handles what this program sends (and its schema scripts), not all of T-SQL.
// USE / CREATE DATABASE act on the connection; CREATE PROCEDURE stores the text in the database's
// tsql_procedures table and EXEC runs the IF/BEGIN/END blocks of that text. Not production code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    sealed class Tok
    {
        /// <summary>text as emitted to SQLite</summary>
        public readonly string T;
        /// <summary>w word, q quoted identifier, s string, n number, v @variable, p punctuation</summary>
        public readonly char K;

        public Tok(string t, char k)
        {
            T = t;
            K = k;
        }

        public string Name => K == 'q' ? T.Substring(1, T.Length - 2).Replace("\"\"", "\"") : T;

        public bool Is(string s)
        {
            return (K == 'w' || K == 'p') && string.Equals(T, s, StringComparison.OrdinalIgnoreCase);
        }
    }

    sealed class TSqlTranslator
    {
        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "from", "where", "and", "or", "not", "as", "on", "when", "then", "else", "end", "case", "is", "in", "like",
            "between", "by", "order", "group", "having", "union", "all", "distinct", "values", "set", "into", "join", "left",
            "right", "inner", "outer", "cross", "asc", "desc", "limit", "exists", "over", "partition", "escape", "top", "with",
            "if", "begin", "return", "glob", "default", "null"
        };
        static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "substr", "substring", "ltrim", "rtrim", "trim", "upper", "lower", "replace", "left", "right", "newid"
        };
        static readonly HashSet<string> CharTypes = new HashSet<string> { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "uniqueidentifier" };
        static readonly HashSet<string> DateTypes = new HashSet<string> { "datetime", "datetime2", "smalldatetime", "date" };

        readonly StandInConnection _c;
        readonly List<string> _out = new List<string>();
        /// <summary>select-list aliases of convert(bit, ...) expressions: the reader types them bool</summary>
        public readonly HashSet<string> BitColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool _returned;
        string _dbo;

        public TSqlTranslator(StandInConnection c)
        {
            _c = c;
        }

        /// <summary>the SQLite statements for the batch (";"-joined); USE, CREATE DATABASE and IF conditions are carried out on the way</summary>
        public string Translate(string batch)
        {
            List<Tok> t = Tokenize(batch);
            int k = At(t, 1, "or") ? 3 : 1;
            if ((At(t, 0, "create") || At(t, 0, "alter")) && (At(t, k, "proc") || At(t, k, "procedure")))
            {
                CreateProcedure(t, k + 1);
            }
            else if (At(t, 0, "create") && At(t, 1, "view"))
            {
                _out.Add(Rewrite(t, true));
            }
            else
            {
                int i = 0;
                Block(t, ref i, true, false);
            }
            return string.Join(";\n", _out);
        }

        #region tokens

        static List<Tok> Tokenize(string sql)
        {
            List<Tok> list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                int j = i + 1;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && j < n && sql[j] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && j < n && sql[j] == '*')
                {
                    int e = sql.IndexOf("*/", j + 1, StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && j < n && sql[j] == '\'')
                {
                    c = sql[++i];
                    j++;
                }
                if (c == '\'')
                {
                    while (j < n && (sql[j] != '\'' || (j + 1 < n && sql[j + 1] == '\'' && ++j > 0))) j++;
                    list.Add(new Tok(sql.Substring(i, Math.Min(j + 1, n) - i), 's'));
                }
                else if (c == '[' || c == '"')
                {
                    j = sql.IndexOf(c == '[' ? ']' : '"', j);
                    if (j < 0) j = n;
                    list.Add(new Tok("\"" + sql.Substring(i + 1, j - i - 1).Replace("\"", "\"\"") + "\"", 'q'));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '@' || sql[j] == '#' || sql[j] == '$')) j++;
                    list.Add(new Tok(sql.Substring(i, j - i), c == '@' ? 'v' : 'w'));
                    j--;
                }
                else if (char.IsDigit(c) || (c == '.' && j < n && char.IsDigit(sql[j])))
                {
                    while (j < n && (char.IsDigit(sql[j]) || sql[j] == '.')) j++;
                    list.Add(new Tok(sql.Substring(i, j - i), 'n'));
                    j--;
                }
                else if (j < n && new[] { "<>", "!=", ">=", "<=", "||" }.Contains(sql.Substring(i, 2)))
                {
                    list.Add(new Tok(sql.Substring(i, 2), 'p'));
                }
                else
                {
                    list.Add(new Tok(c.ToString(), 'p'));
                    j--;
                }
                i = j + 1;
            }
            return list;
        }

        static string Join(IEnumerable<Tok> toks)
        {
            StringBuilder sb = new StringBuilder();
            Tok prev = null;
            foreach (Tok t in toks)
            {
                if (prev != null && !(prev.T == "." || t.T == "." || t.T == "," || t.T == ")" || prev.T == "(" || (t.T == "(" && prev.K == 'w')))
                {
                    sb.Append(' ');
                }
                sb.Append(t.T);
                prev = t;
            }
            return sb.ToString();
        }

        static bool At(List<Tok> t, int i, string word)
        {
            return i < t.Count && t[i].Is(word);
        }

        static int Match(List<Tok> t, int open)
        {
            int depth = 0;
            for (int k = open; k < t.Count; k++)
            {
                if (t[k].T == "(") depth++;
                else if (t[k].T == ")" && --depth == 0) return k;
            }
            return t.Count - 1;
        }

        static int MatchBack(List<Tok> t, int close)
        {
            int depth = 0;
            for (int k = close; k >= 0; k--)
            {
                if (t[k].T == ")") depth++;
                else if (t[k].T == "(" && --depth == 0) return k;
            }
            return 0;
        }

        /// <summary>index of the "end" closing the "case" at i (or, backwards, of the "case" opening the "end" at i)</summary>
        static int CaseMatch(List<Tok> t, int i, int step)
        {
            int depth = 0;
            for (int k = i; k >= 0 && k < t.Count; k += step)
            {
                if (t[k].Is("case")) depth += step;
                else if (t[k].Is("end")) depth -= step;
                if (depth == 0) return k;
            }
            return i;
        }

        /// <summary>the comma-separated items of t[from..to) at its own depth</summary>
        static List<List<Tok>> Args(List<Tok> t, int from, int to)
        {
            List<List<Tok>> args = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            for (int k = from; k < to; k++)
            {
                if (t[k].T == "(") depth++;
                else if (t[k].T == ")") depth--;
                if (depth == 0 && t[k].T == ",") args.Add(new List<Tok>());
                else args[args.Count - 1].Add(t[k]);
            }
            return args;
        }

        static void Splice(List<Tok> t, int from, int last, string sql)
        {
            t.RemoveRange(from, last - from + 1);
            t.InsertRange(from, Tokenize(sql));
        }

        static string Lit(string s)
        {
            return "'" + s.Replace("'", "''") + "'";
        }

        #endregion

        #region statements and control flow

        /// <summary>runs statements (and IF/BEGIN/END/RETURN) from t[i]; single: only one statement or block</summary>
        void Block(List<Tok> t, ref int i, bool run, bool single)
        {
            while (i < t.Count)
            {
                if (t[i].T == ";")
                {
                    i++;
                    continue;
                }
                if (At(t, i, "end") || At(t, i, "else"))
                {
                    return;
                }
                if (At(t, i, "begin"))
                {
                    i++;
                    Block(t, ref i, run, false);
                    if (At(t, i, "end")) i++;
                }
                else if (At(t, i, "if"))
                {
                    int s = ++i, depth = 0;
                    for (; i < t.Count; i++)
                    {
                        if (t[i].T == "(") depth++;
                        else if (t[i].T == ")") depth--;
                        else if (depth == 0 && t[i].K == 'w' && StatementStart(t[i].T)) break;
                    }
                    // Eval queries the connection at once, while the batch's earlier statements
                    // only wait in _out until Translate returns (or a USE or CREATE DATABASE
                    // flushes them), so an IF sees the data as it stood before those statements;
                    // SQL Server runs them in order first.
                    bool ok = run && !_returned && Eval(t.GetRange(s, i - s));
                    Block(t, ref i, ok, true);
                    if (At(t, i, "else"))
                    {
                        i++;
                        Block(t, ref i, run && !ok, true);
                    }
                }
                else if (At(t, i, "return"))
                {
                    i++;
                    _returned |= run;
                }
                else
                {
                    int e = StatementEnd(t, i);
                    if (run && !_returned)
                    {
                        Statement(t.GetRange(i, e - i));
                    }
                    i = e;
                }
                if (single)
                {
                    return;
                }
            }
        }

        static bool StatementStart(string w)
        {
            switch (w.ToLowerInvariant())
            {
                case "begin": case "if": case "else": case "return": case "select": case "insert": case "update": case "delete":
                case "create": case "drop": case "alter": case "use": case "exec": case "execute": case "declare": case "set": case "print": case "truncate":
                    return true;
            }
            return false;
        }

        /// <summary>T-SQL needs no ";" between statements: find where the statement at i ends</summary>
        static int StatementEnd(List<Tok> t, int i)
        {
            int depth = 0, cases = 0;
            string first = t[i].T.ToLowerInvariant();
            bool query = first == "select";
            for (int k = i + 1; k < t.Count; k++)
            {
                if (t[k].T == "(") depth++;
                else if (t[k].T == ")") depth--;
                if (depth > 0) continue;
                if (t[k].T == ";") return k;
                if (t[k].K != 'w') continue;
                string w = t[k].T.ToLowerInvariant(), prev = t[k - 1].T.ToLowerInvariant();
                if (w == "case") cases++;
                else if (w == "end" && cases-- == 0) return k;
                if (cases > 0 || !StatementStart(w)) continue;
                if (w == "update" && (prev == "on" || prev == "for")) continue;
                if (w == "set" && first == "update") continue;
                if (w == "select")
                {
                    if (prev == "union" || prev == "all" || prev == "except" || prev == "intersect" || (!query && (first == "insert" || first == "create" || first == "with")))
                    {
                        query = true;
                        continue;
                    }
                }
                return k;
            }
            return t.Count;
        }

        void Statement(List<Tok> s)
        {
            string w = s[0].T.ToLowerInvariant();
            if (w == "set" && s.Count > 1 && s[1].K == 'w')
            {
                return; // SET NOCOUNT / ANSI_NULLS / QUOTED_IDENTIFIER ...: session options without meaning here
            }
            if (w == "use")
            {
                Flush();
                _c.Use(s[1].Name);
            }
            else if (w == "create" && At(s, 1, "database"))
            {
                Flush();
                _c.CreateDatabase(s[2].Name);
            }
            else if (w == "exec" || w == "execute")
            {
                Exec(s);
            }
            else if (w == "create" && At(s, 1, "table"))
            {
                _out.Add(CreateTable(s));
            }
            else if (w == "declare" || w == "set" || w == "print")
            {
                // SQL Server runs DECLARE, SET of a variable and PRINT; here they throw, so
                // batches and procedure bodies cannot use local variables.
                throw new NotSupportedException("The SQL Server stand-in does not support " + w.ToUpperInvariant() + ".");
            }
            else
            {
                _out.Add(Rewrite(s, false));
            }
        }

        void Flush()
        {
            if (_out.Count > 0)
            {
                _c.Run(string.Join(";\n", _out));
                _out.Clear();
            }
        }

        bool Eval(List<Tok> cond)
        {
            return Convert.ToInt64(_c.Row("select case when " + Rewrite(cond, false) + " then 1 else 0 end")[0]) == 1;
        }

        #endregion

        #region DDL, procedures

        string CreateTable(List<Tok> s)
        {
            int open = s.FindIndex(x => x.T == "(");
            List<Tok> name = s.GetRange(2, open - 2);
            Names(name, false);
            string table = name[name.Count - 1].T, schema = name.Count > 1 ? name[0].T + "." : "";
            List<string> cols = new List<string>(), fix = new List<string>(), when = new List<string>();
            foreach (List<Tok> item in Args(s, open + 1, Match(s, open)))
            {
                if (item.Count == 0) continue;
                if (item[0].K == 'w' && new[] { "constraint", "primary", "unique", "foreign", "check" }.Contains(item[0].T.ToLowerInvariant()))
                {
                    for (int k = 0; k < item.Count; k++)
                    {
                        if (item[k].Is("clustered") || item[k].Is("nonclustered")) item.RemoveAt(k--);
                        else if (item[k].Is("with") && At(item, k + 1, "(")) item.RemoveRange(k, Match(item, k + 1) - k-- + 1);
                        else if (item[k].Is("on") && k + 1 < item.Count && item[k + 1].Name.Equals("primary", StringComparison.OrdinalIgnoreCase)) item.RemoveRange(k--, 2);
                    }
                    cols.Add(Join(item));
                    continue;
                }
                string col = item[0].T, type = item[1].Name.ToLowerInvariant(), size = "";
                int r = 2;
                if (At(item, 2, "("))
                {
                    r = Match(item, 2) + 1;
                    if (item[3].K == 'n') size = Join(item.GetRange(2, r - 2));
                }
                // SQLite reports INTEGER/REAL/TEXT in upper case like undeclared values: keep these declared names apart
                string decl = type == "integer" ? "int" : type == "real" ? "real(24)" : type == "text" ? "text(2147483647)" : type + size;
                List<Tok> rest = item.GetRange(r, item.Count - r);
                int id = rest.FindIndex(x => x.Is("identity"));
                if (id >= 0)
                {
                    // IDENTITY with its seed and increment is dropped, and the declared type never
                    // becomes SQLite's INTEGER, so the column gets no generated values, unlike SQL
                    // Server.
                    rest.RemoveRange(id, At(rest, id + 1, "(") ? Match(rest, id + 1) - id + 1 : 1);
                }
                int d = rest.FindIndex(x => x.Is("default"));
                if (d >= 0 && !At(rest, d + 1, "("))
                {
                    rest.Insert(TermEnd(rest, d + 1), new Tok(")", 'p'));
                    rest.Insert(d + 1, new Tok("(", 'p'));
                }
                // Character columns compare case-insensitively through SQLite's NOCASE, which
                // folds only ASCII letters, while SQL Server follows the column's collation, which
                // may be case-sensitive or may fold other letters too.
                cols.Add(col + " " + decl + (rest.Count > 0 ? " " + Rewrite(rest, false) : "") + (CharTypes.Contains(type) ? " collate nocase" : ""));
                if (type == "bit")
                {
                    fix.Add(col + "=tsql_bit(" + col + ")");
                    when.Add("typeof(new." + col + ")='text'");
                }
                else if (DateTypes.Contains(type))
                {
                    fix.Add(col + "=tsql_datetime(" + col + ")");
                    when.Add("length(new." + col + ")<>23");
                }
            }
            string sql = "create table " + schema + table + " (" + string.Join(", ", cols) + ")";
            // bit columns take 'True'/'False' and datetime columns any date text, as SQL Server converts them on write
            foreach (string ev in fix.Count > 0 ? new[] { "insert", "update" } : new string[0])
            {
                sql += ";\ncreate trigger " + schema + "\"" + name[name.Count - 1].Name + "$tsql_" + ev + "\" after " + ev + " on " + table
                    + " when " + string.Join(" or ", when) + " begin update " + table + " set " + string.Join(", ", fix) + " where rowid=new.rowid; end";
            }
            return sql;
        }

        void CreateProcedure(List<Tok> t, int k)
        {
            int e = k;
            while (e + 2 < t.Count && t[e + 1].T == ".") e += 2;
            string schema = e - k == 4 ? _c.Schema(t[k].Name) : "main";
            int a = e + 1;
            while (a < t.Count && !t[a].Is("as")) a++;
            string ps = string.Join(",", t.GetRange(e + 1, a - e - 1).Where(x => x.K == 'v').Select(x => x.T));
            // Procedures are rows of an ordinary table in the target database, so that table shows
            // among the database's tables, where SQL Server keeps procedures in its catalog.
            _out.Add("create table if not exists " + schema + ".tsql_procedures (name text primary key collate nocase, params text, body text)");
            // Because of insert or replace, a CREATE over an existing procedure name silently
            // overwrites it, where SQL Server raises an error unless ALTER is used.
            _out.Add("insert or replace into " + schema + ".tsql_procedures values (" + Lit(t[e].Name) + ", " + Lit(ps) + ", " + Lit(Join(t.GetRange(a + 1, t.Count - a - 1))) + ")");
        }

        /// <summary>EXEC db.dbo.proc 'a','b',...: the arguments take the declared parameters' places in order</summary>
        void Exec(List<Tok> s)
        {
            int e = 1;
            while (e + 2 < s.Count && s[e + 1].T == ".") e += 2;
            string schema = e == 5 ? _c.Schema(s[1].Name) : "main", name = s[e].Name;
            object[] row = _c.Row("select params, body from " + schema + ".tsql_procedures where name=" + Lit(name));
            if (row == null)
            {
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
            string[] ps = ((string)row[0]).Split(',', StringSplitOptions.RemoveEmptyEntries);
            List<List<Tok>> args = Args(s, e + 1, s.Count);
            Dictionary<string, List<Tok>> map = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
            for (int k = 0; k < ps.Length; k++)
            {
                // Arguments bind by position only, and a missing one becomes NULL; SQL Server also
                // binds @name = value by name, applies the parameter's declared default, and
                // raises an error for a missing parameter that has none.
                map[ps[k]] = k < args.Count && args[k].Count > 0 ? args[k] : new List<Tok> { new Tok("NULL", 'w') };
            }
            List<Tok> body = new List<Tok>();
            foreach (Tok x in Tokenize((string)row[1]))
            {
                if (x.K == 'v' && map.TryGetValue(x.T, out List<Tok> v)) body.AddRange(v);
                else body.Add(x);
            }
            string dbo = _dbo;
            bool returned = _returned;
            _dbo = schema;
            int i = 0;
            Block(body, ref i, true, false);
            _dbo = dbo;
            _returned = returned;
        }

        #endregion

        #region expressions

        /// <summary>one T-SQL statement as SQLite's (view: CREATE VIEW, whose names must stay unqualified)</summary>
        string Rewrite(List<Tok> src, bool view)
        {
            List<Tok> s = new List<Tok>(src);
            Names(s, view);
            if (s.Count > 1 && s[0].Is("delete") && !s[1].Is("from"))
            {
                s.Insert(1, new Tok("from", 'w'));
            }
            for (int i = 0; i < s.Count; i++)
            {
                if (s[i].K != 'w') continue;
                string w = s[i].T.ToLowerInvariant();
                bool call = At(s, i + 1, "(");
                if (w == "top" && i > 0 && (s[i - 1].Is("select") || s[i - 1].Is("distinct")))
                {
                    Top(s, i--);
                }
                else if (call && w == "convert")
                {
                    int close = Match(s, i + 1);
                    List<List<Tok>> a = Args(s, i + 2, close);
                    Splice(s, i, close, CastTo(a[0], Join(a[1])));
                }
                else if (call && w == "cast")
                {
                    int close = Match(s, i + 1), a = close - 1;
                    while (a > i && !s[a].Is("as")) a--;
                    List<Tok> type = s.GetRange(a + 1, close - a - 1);
                    if (!new[] { "int", "integer", "real", "text" }.Contains(type[0].T.ToLowerInvariant()))
                    {
                        Splice(s, i, close, CastTo(type, Join(s.GetRange(i + 2, a - i - 2))));
                    }
                }
                else if (call && w == "isnull")
                {
                    s[i] = new Tok("ifnull", 'w');
                }
                else if (call && w == "db_id")
                {
                    // db_id yields 1 for any database whose file exists, not the database's own id
                    // as SQL Server gives; only whether it is NULL carries over.
                    Splice(s, i, i + 3, File.Exists(_c.DbFile(s[i + 2].Name.Trim('\''))) ? "1" : "NULL");
                }
                else if (w == "collate")
                {
                    // An explicit COLLATE clause is dropped, so comparisons keep the column's own
                    // collation, where SQL Server applies the named one.
                    s.RemoveRange(i--, 2);
                }
            }
            Plus(s);
            FindBitColumns(s);
            return Join(s);
        }

        void FindBitColumns(List<Tok> s)
        {
            for (int k = 1; k + 1 < s.Count; k++)
            {
                if (!s[k].Is("as")) continue;
                int a = k - 1, depth = 0;
                for (; a >= 0; a--)
                {
                    if (s[a].T == ")") depth++;
                    else if (s[a].T == "(") depth--;
                    if (depth < 0 || (depth == 0 && (s[a].T == "," || s[a].Is("select") || s[a].Is("distinct")))) break;
                }
                List<Tok> item = s.GetRange(a + 1, k - a - 1);
                bool bit = item.Count > 0 && item[0].Is("tsql_bit") && Match(item, 1) == item.Count - 1;
                if (item.Count > 0 && item[0].Is("case") && CaseMatch(item, 0, 1) == item.Count - 1)
                {
                    List<int> values = Enumerable.Range(1, item.Count - 1).Where(j => item[j - 1].Is("then") || item[j - 1].Is("else")).ToList();
                    bit = values.All(j => item[j].Is("tsql_bit"));
                }
                if (bit) BitColumns.Add(s[k + 1].Name);
            }
        }

        /// <summary>db.dbo.t → schema.t (main for the current database); dbo.t → t</summary>
        void Names(List<Tok> s, bool view)
        {
            for (int i = 0; i + 2 < s.Count; i++)
            {
                if ((s[i].K != 'w' && s[i].K != 'q') || s[i + 1].T != "." || (i > 0 && s[i - 1].T == "."))
                {
                    continue;
                }
                if (s[i].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {
                    if (_dbo == null || _dbo == "main") s.RemoveRange(i, 2);
                    else s[i] = new Tok(_dbo, 'q');
                    continue;
                }
                bool empty = s[i + 2].T == ".";
                if (!empty && !(s[i + 2].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 3 < s.Count && s[i + 3].T == "."))
                {
                    continue;
                }
                string schema = _c.Schema(s[i].Name);
                s.RemoveRange(i + 1, empty ? 1 : 2);
                if (view && schema == "main") s.RemoveRange(i, 2);
                else s[i] = new Tok(schema, 'q');
            }
        }

        /// <summary>select top N ... → select ... limit N, at the end of that select</summary>
        static void Top(List<Tok> s, int i)
        {
            bool paren = s[i + 1].T == "(";
            string n = s[i + (paren ? 2 : 1)].T;
            s.RemoveRange(i, paren ? 4 : 2);
            int sel = i - 1;
            while (!s[sel].Is("select")) sel--;
            int depth = 0, e = sel + 1;
            for (; e < s.Count; e++)
            {
                if (s[e].T == "(") depth++;
                else if (s[e].T == ")" && depth-- == 0) break;
            }
            s.InsertRange(e, new[] { new Tok("limit", 'w'), new Tok(n, 'n') });
        }

        /// <summary>convert(type, e) / cast(e as type) in SQLite's terms</summary>
        static string CastTo(List<Tok> type, string e)
        {
            string t = type[0].T.ToLowerInvariant();
            string size = type.Count > 2 && type[2].K == 'n' ? type[2].T : null;
            switch (t)
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint":
                    // Text that is not a number casts to 0 or to its leading digits here, where
                    // SQL Server's convert to an integer type raises an error; a value beyond the
                    // target type's range, such as 300 for tinyint, passes unchecked instead of
                    // overflowing.
                    return "cast((" + e + ") as integer)";
                case "bit":
                    return "tsql_bit(" + e + ")";
                case "decimal": case "numeric": case "money": case "smallmoney":
                    // Decimal and money values become floating point rounded to the scale (0 when
                    // none is given), while SQL Server keeps exact decimal digits and enforces the
                    // precision.
                    return "round(cast((" + e + ") as real), " + (type.Count > 4 && type[4].K == 'n' ? type[4].T : t.EndsWith("money") ? "4" : "0") + ")";
                case "float": case "real":
                    return "cast((" + e + ") as real)";
                case "datetime": case "datetime2": case "smalldatetime": case "date":
                    return "tsql_datetime(" + e + ")";
                default:
                    // Without a length nothing is cut here, while SQL Server's convert or cast to
                    // char or varchar with no length keeps at most 30 characters.
                    return size != null ? "substr(cast((" + e + ") as text), 1, " + size + ")" : "cast((" + e + ") as text)";
            }
        }

        /// <summary>a + b chains: "||" when an operand is a string, tsql_add for column + column, numeric "+" kept</summary>
        static void Plus(List<Tok> s)
        {
            for (int i = 0; i < s.Count; i++)
            {
                if (s[i].T != "+" || !Binary(s, i)) continue;
                int a = TermStart(s, i);
                while (a > 1 && (s[a - 1].T == "+" || s[a - 1].T == "-") && Binary(s, a - 1)) a = TermStart(s, a - 1);
                List<List<Tok>> terms = new List<List<Tok>>();
                List<string> ops = new List<string>();
                int k = a;
                while (true)
                {
                    int e = TermEnd(s, k);
                    terms.Add(s.GetRange(k, e - k));
                    if (e < s.Count && (s[e].T == "+" || s[e].T == "-"))
                    {
                        ops.Add(s[e].T);
                        k = e + 1;
                    }
                    else
                    {
                        k = e;
                        break;
                    }
                }
                bool str = terms.Any(Stringy);
                if (!str && !terms.All(x => x.All(y => y.K == 'w' || y.K == 'q' || y.T == ".")))
                {
                    continue;
                }
                string acc = Wrap(terms[0]);
                for (int j = 0; j < ops.Count; j++)
                {
                    string term = Wrap(terms[j + 1]);
                    // When any term is text, the whole chain joins as text, so '1' + 2 gives '12'
                    // here, where SQL Server converts the text to a number and gives 3, or raises
                    // an error if it cannot.
                    acc = ops[j] == "-" ? "(" + acc + " - " + term + ")" : str ? acc + " || " + term : "tsql_add(" + acc + ", " + term + ")";
                }
                Splice(s, a, k - 1, acc);
                i = a - 1;
            }
        }

        static string Wrap(List<Tok> term)
        {
            return term.Count == 1 ? term[0].T : "(" + Join(term) + ")";
        }

        /// <summary>does the "+" or "-" at i follow an operand?</summary>
        static bool Binary(List<Tok> s, int i)
        {
            if (i == 0) return false;
            Tok p = s[i - 1];
            return p.K == 's' || p.K == 'n' || p.K == 'q' || p.K == 'v' || p.T == ")" || (p.K == 'w' && (!Keywords.Contains(p.T) || p.Is("end") || p.Is("null")));
        }

        static int TermStart(List<Tok> s, int end)
        {
            int k = end - 1;
            while (true)
            {
                if (s[k].T == ")")
                {
                    k = MatchBack(s, k);
                    if (k > 0 && s[k - 1].K == 'w' && (!Keywords.Contains(s[k - 1].T) || s[k - 1].Is("left") || s[k - 1].Is("right"))) k--;
                }
                else if (s[k].Is("end"))
                {
                    k = CaseMatch(s, k, -1);
                }
                while (k > 1 && s[k - 1].T == ".") k -= 2;
                if (k > 1 && (s[k - 1].T == "*" || s[k - 1].T == "/" || s[k - 1].T == "%"))
                {
                    k -= 2;
                    continue;
                }
                if (k > 0 && (s[k - 1].T == "-" || s[k - 1].T == "+") && !Binary(s, k - 1)) k--;
                return k;
            }
        }

        static int TermEnd(List<Tok> s, int k)
        {
            while (true)
            {
                while (k < s.Count && (s[k].T == "-" || s[k].T == "+")) k++;
                if (k >= s.Count) return k;
                if (s[k].T == "(")
                {
                    k = Match(s, k) + 1;
                }
                else if (s[k].Is("case"))
                {
                    k = CaseMatch(s, k, 1) + 1;
                }
                else
                {
                    k++;
                    while (k + 1 < s.Count && s[k].T == ".") k += 2;
                    if (At(s, k, "(")) k = Match(s, k) + 1;
                }
                if (k < s.Count && (s[k].T == "*" || s[k].T == "/" || s[k].T == "%"))
                {
                    k++;
                    continue;
                }
                return k;
            }
        }

        static bool Stringy(List<Tok> t)
        {
            if (t.Count == 0) return false;
            if (t[0].T == "(" && Match(t, 0) == t.Count - 1) return Stringy(t.GetRange(1, t.Count - 2));
            if (t[0].Is("case")) return t.Where((x, k) => x.K == 's' && k > 0 && (t[k - 1].Is("then") || t[k - 1].Is("else"))).Any();
            if (t[0].K == 'w' && At(t, 1, "(") && Match(t, 1) == t.Count - 1)
            {
                string f = t[0].T.ToLowerInvariant();
                if (f == "cast") return t[t.Count - 2].Is("text");
                if (f == "ifnull" || f == "coalesce") return Args(t, 2, t.Count - 1).Any(Stringy);
                return StringFunctions.Contains(f);
            }
            int depth = 0;
            foreach (Tok x in t)
            {
                if (x.T == "(") depth++;
                else if (x.T == ")") depth--;
                else if (depth == 0 && (x.K == 's' || x.T == "||")) return true;
            }
            return false;
        }

        #endregion
    }
}
