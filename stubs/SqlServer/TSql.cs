// Part of the SQL Server stand-in (see TdsServer.cs): runs the T-SQL that ETS.cs and its scripts
// send on SQLite. It translates what the project's SQL uses (TOP, ISNULL, '+' on strings, CONVERT,
// CAST, OBJECT_ID, SYSOBJECTS, DBO., WITH (NOLOCK)) and interprets batches (IF, BEGIN...END, DECLARE,
// SET, SELECT @v =, EXEC sp_executesql, RETURN, UPDATE ... OUTPUT DELETED). CREATE PROC/FUNCTION are kept in
// __PROCS; procedures run when called, functions are expanded in place. It is no general T-SQL engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

[SqliteFunction(Name = "tsql_plus", Arguments = -1, FuncType = FunctionType.Scalar)]
class TSqlPlus : SqliteFunction
{
    // T-SQL '+': joins the operands when one is text, adds them otherwise; NULL when one is NULL.
    public override object Invoke(object[] args)
    {
        // One text operand turns the whole call into a join, so '1' + 1 gives '11' here. SQL
        // Server converts the text to a number by type precedence and gives 2, or fails when the
        // text is not numeric.
        bool text = false, real = false;
        foreach (object v in args)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            text |= v is string;
            real |= v is double;
        }
        StringBuilder b = new StringBuilder();
        double d = 0;
        long n = 0;
        foreach (object v in args)
        {
            if (text) b.Append(TSql.Text(v));
            else if (real) d += Convert.ToDouble(v);
            else n += Convert.ToInt64(v);
        }
        return text ? (object)b.ToString() : real ? (object)d : n;
    }
}

enum K { Id, Var, Str, Num, Op }

class Tok
{
    public K K;
    public string S;
    public bool Br;
    public Tok(K k, string s) { K = k; S = s; }
    // Upper-case word or operator; "" for literals, variables and [bracketed] names.
    public string U { get { return K == K.Id && !Br ? S.ToUpperInvariant() : K == K.Op ? S : ""; } }
}

class TSql
{
    public class Result { public string[] Names, Types; public List<object[]> Rows = new List<object[]>(); public int Count = -1; }
    class Scope { public Dictionary<string, object> V = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); public bool Returned; }

    SqliteConnection conn;
    Dictionary<string, string[]> defs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
    static readonly HashSet<string> Starts = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET",
        "IF", "BEGIN", "END", "ELSE", "EXEC", "EXECUTE", "RETURN", "CREATE", ";" };
    static readonly HashSet<string> Words = new HashSet<string> { "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "THEN", "ELSE",
        "WHEN", "CASE", "AS", "ON", "IN", "IS", "LIKE", "BETWEEN", "SET", "VALUES", "BY", "JOIN", "UNION", "ALL", "DISTINCT",
        "TOP", "EXISTS", "RETURN", "INTO", "ASC", "DESC" };

    public TSql(string file)
    {
        SqliteFunction.RegisterFunction(typeof(TSqlPlus));
        conn = new SqliteConnection("Data Source=" + file);
        conn.Open();
        new SqliteCommand("CREATE TABLE IF NOT EXISTS __PROCS (NAME NVARCHAR COLLATE NOCASE PRIMARY KEY, XTYPE NVARCHAR, BODY NVARCHAR);" +
            "CREATE VIEW IF NOT EXISTS SYSOBJECTS AS SELECT rowid AS ID, name AS NAME, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS XTYPE " +
            "FROM sqlite_master WHERE type IN ('table','view') UNION ALL SELECT rowid + 1000000, NAME, XTYPE FROM __PROCS", conn).ExecuteNonQuery();
        using (SqliteDataReader r = new SqliteCommand("SELECT NAME, XTYPE, BODY FROM __PROCS", conn).ExecuteReader())
            while (r.Read()) defs[r.GetString(0)] = new string[] { r.GetString(1), r.GetString(2) };
    }

    public static string Text(object v)
    {
        // Dates are written to whole seconds, so a DateTime parameter loses its fraction here. SQL
        // Server's datetime keeps milliseconds to about three.
        if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // 'R' writes every digit, so 1.0/3 gives 0.3333333333333333. SQL Server's default
        // float-to-text conversion stops at six significant digits, giving 0.333333.
        if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
        return Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    public void Script(string path)
    {
        foreach (string batch in Regex.Split(File.ReadAllText(path), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            Batch(batch, null, new List<Result>());
    }

    public void Batch(string sql, Dictionary<string, object> vars, List<Result> results)
    {
        lock (this)
        {
            Scope sc = new Scope();
            if (vars != null) foreach (KeyValuePair<string, object> v in vars) sc.V[v.Key] = v.Value;
            List<Tok> t = Lex(sql);
            Run(t, 0, t.Count, sc, results);
        }
    }

    // Runs a stored procedure; answers its variables, the OUTPUT parameters among them.
    public Dictionary<string, object> Proc(string name, Dictionary<string, object> args, List<Result> results)
    {
        lock (this)
        {
            string[] def;
            if (!defs.TryGetValue(name, out def) || def[0] != "P") throw new Exception("Could not find stored procedure '" + name + "'.");
            List<Tok> t = Lex(def[1]);
            Scope sc = new Scope();
            int i = Name(t, 2) + 1;
            if (t[i].U == "(") i++;
            while (t[i].K == K.Var)
            {
                object v = null, given;
                string p = t[i].S;
                i = SkipType(t, i + 1);
                if (t[i].U == "=") { v = Literal(t[i + 1]); i += 2; }
                if (t[i].U == "OUTPUT" || t[i].U == "OUT") i++;
                // A parameter that is neither passed nor given a default becomes NULL here. SQL
                // Server stops the call with an error saying the parameter was not supplied.
                sc.V[p] = args.TryGetValue(p, out given) ? given : v;
                if (t[i].U == ",") i++;
            }
            if (t[i].U == ")") i++;
            Run(t, i + 1, t.Count, sc, results);
            return sc.V;
        }
    }

    static object Literal(Tok k)
    {
        if (k.K == K.Str) return k.S;
        if (k.K == K.Num) return k.S.Contains(".") ? (object)double.Parse(k.S, CultureInfo.InvariantCulture) : long.Parse(k.S);
        return null;
    }

    static bool In(string u, params string[] set) { return Array.IndexOf(set, u) >= 0; }

    static int Name(List<Tok> t, int i) { return t[i].U == "DBO" && t[i + 1].U == "." ? i + 2 : i; }

    static int SkipType(List<Tok> t, int i)
    {
        return t[i + 1].U == "(" ? Match(t, i + 1) + 1 : i + 1;
    }

    // ---- lexing and writing back ----

    static char At(string s, int i) { return i < s.Length ? s[i] : '\0'; }

    static List<Tok> Lex(string s)
    {
        List<Tok> t = new List<Tok>();
        for (int i = 0; i < s.Length; )
        {
            char c = s[i];
            int j = i + 1;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && At(s, j) == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
            if (c == '/' && At(s, j) == '*') { int e = s.IndexOf("*/", j); i = e < 0 ? s.Length : e + 2; continue; }
            if ((c == 'N' || c == 'n') && At(s, j) == '\'') { c = '\''; j++; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c;
                StringBuilder b = new StringBuilder();
                for (; j < s.Length && (s[j] != close || At(s, j + 1) == close); j++)
                {
                    if (s[j] == close) j++;
                    b.Append(s[j]);
                }
                if (j >= s.Length) throw new Exception("Unclosed quotation mark after the character string '" + b + "'.");
                t.Add(new Tok(c == '\'' ? K.Str : K.Id, b.ToString()) { Br = c != '\'' });
                i = j + 1;
                continue;
            }
            bool word = char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#';
            if (word || c == '.' && char.IsDigit(At(s, j)))
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$'
                       || s[j] == '.' && !char.IsLetter(c) && c != '_' && c != '@')) j++;
            else if ("<>!".IndexOf(c) >= 0 && "=<>".IndexOf(At(s, j)) >= 0) j++;
            string w = s.Substring(i, j - i);
            t.Add(new Tok(char.IsDigit(c) || c == '.' && w.Length > 1 ? K.Num : c == '@' ? K.Var : word ? K.Id : K.Op, w));
            i = j;
        }
        return t;
    }

    static string Emit(List<Tok> t, int from, int to)
    {
        StringBuilder b = new StringBuilder();
        for (int i = from; i < to; i++)
        {
            Tok k = t[i];
            if (i > from && k.U != "." && t[i - 1].U != ".") b.Append(' ');
            // Any quoted text shaped exactly like yyyy-mm-dd is sent with a midnight time added,
            // even one written into a text column. SQL Server keeps such a literal as written.
            if (k.K == K.Str)
                b.Append('\'').Append(Regex.IsMatch(k.S, @"^\d{4}-\d\d-\d\d$") ? k.S + " 00:00:00" : k.S.Replace("'", "''")).Append('\'');
            else if (k.Br) b.Append('[').Append(k.S.Replace("]", "]]")).Append(']');
            else b.Append(k.S);
        }
        return b.ToString();
    }

    // ---- statements ----

    static int Match(List<Tok> t, int i)
    {
        for (int d = 0; i < t.Count; i++)
            if (t[i].U == "(") d++;
            else if (t[i].U == ")" && --d == 0) return i;
        throw new Exception("Incorrect syntax: ')' expected.");
    }

    // End (exclusive) of the statement that starts at p.
    static int Extent(List<Tok> t, int p)
    {
        string k = t[p].U;
        if (k == "BEGIN")
        {
            int i = p + 1;
            while (i < t.Count && t[i].U != "END") i = Extent(t, i);
            return i + 1;
        }
        if (k == "IF")
        {
            int i = Extent(t, Scan(t, p + 1, k));
            return i < t.Count && t[i].U == "ELSE" ? Extent(t, i + 1) : i;
        }
        if (k == "CREATE" && t[p + 1].U != "TABLE") return t.Count;
        return Scan(t, p + 1, k);
    }

    // The next statement's start at the outer level, from i in a statement that began with 'first'.
    static int Scan(List<Tok> t, int i, string first)
    {
        bool set = first != "UPDATE", select = first == "INSERT";
        for (int depth = 0, cases = 0; i < t.Count; i++)
        {
            string u = t[i].U;
            if (u == "(") depth++;
            else if (u == ")") depth--;
            else if (u == "CASE") cases++;
            else if (u == "END" && cases > 0) cases--;
            else if (u == "VALUES") select = false;
            else if (depth == 0 && cases == 0 && Starts.Contains(u))
            {
                if (u == "SET" && !set) set = true;
                else if (u == "SELECT" && (select || In(t[i - 1].U, "UNION", "ALL", "EXCEPT", "INTERSECT"))) select = false;
                else break;
            }
        }
        return i;
    }

    void Run(List<Tok> t, int p, int end, Scope sc, List<Result> results)
    {
        while (p < end && !sc.Returned)
        {
            int e = Extent(t, p);
            switch (t[p].U)
            {
                case ";": e = p + 1; break;
                case "BEGIN": Run(t, p + 1, e - 1, sc, results); break;
                case "IF":
                    int c = Scan(t, p + 1, "IF"), then = Extent(t, c);
                    if (Convert.ToInt64(Eval(Lex("CASE WHEN").Concat(t, p + 1, c).Concat(Lex("THEN 1 ELSE 0 END")), sc)) == 1)
                        Run(t, c, then, sc, results);
                    else if (then < e) Run(t, then + 1, e, sc, results);
                    break;
                case "DECLARE":
                    for (int i = p + 1; i < e; i++)
                    {
                        string name = t[i].S;
                        i = SkipType(t, i + 1);
                        int x = i < e && t[i].U == "=" ? Item(t, i + 1, e) : i;
                        sc.V[name] = x > i ? Eval(t.GetRange(i + 1, x - i - 1), sc) : null;
                        i = x;
                    }
                    break;
                case "SET":
                    if (t[p + 1].K == K.Var) sc.V[t[p + 1].S] = Eval(t.GetRange(p + 3, e - p - 3), sc);
                    break;
                case "SELECT": Select(t.GetRange(p, e - p), sc, results); break;
                case "INSERT": case "UPDATE": case "DELETE":
                    // UPDATE t SET ... OUTPUT DELETED.x WHERE ...: the rows as they were, then the update (one step under the lock).
                    int o = t.FindIndex(p, e - p, k => k.U == "OUTPUT"), w = o < 0 ? e : t.FindIndex(o, e - o, k => k.U == "WHERE");
                    if (w < 0) w = e;
                    // The OUTPUT rows come from a separate SELECT run before the change, with the
                    // same WHERE and the table aliased as DELETED, so only DELETED columns can be
                    // named. SQL Server also offers INSERTED.
                    if (o >= 0) results.Add(Query(Lex("SELECT").Concat(t, o + 1, w).Concat(Lex("FROM")).Concat(t, p + 1, p + 2).Concat(Lex("AS DELETED")).Concat(t, w, e), sc));
                    using (SqliteCommand cmd = Command(o < 0 ? t.GetRange(p, e - p) : t.GetRange(p, o - p).Concat(t, w, e), sc))
                        results.Add(new Result { Count = cmd.ExecuteNonQuery() });
                    break;
                case "EXEC": case "EXECUTE":
                    if (t[p + 1].U != "SP_EXECUTESQL") throw new Exception("Only EXEC sp_executesql is supported.");
                    Batch(Text(Eval(t.GetRange(p + 2, e - p - 2), sc)), null, results);
                    break;
                // The value after RETURN is skipped with the rest of the statement, so a procedure
                // here yields no return status, unlike SQL Server's RETURN n.
                case "RETURN": sc.Returned = true; break;
                case "CREATE": Create(t.GetRange(p, e - p)); break;
                default: throw new Exception("Incorrect syntax near '" + t[p].S + "'.");
            }
            p = e;
        }
    }

    // End of the list item that starts at i: the next ',' at the outer level, or end.
    static int Item(List<Tok> t, int i, int end)
    {
        for (int depth = 0; i < end; i++)
            if (t[i].U == "(") depth++;
            else if (t[i].U == ")") depth--;
            else if (depth == 0 && (t[i].U == "," || t[i].U == "FROM")) break;
        return i;
    }

    void Select(List<Tok> t, Scope sc, List<Result> results)
    {
        int q = t[1].U != "TOP" ? 1 : t[2].U == "(" ? 5 : 3;
        if (!(t[q].K == K.Var && t[q + 1].U == "=")) { results.Add(Query(t, sc)); return; }
        // SELECT @a = x, @b = y FROM ...: each row assigns, the last one stays.
        List<string> names = new List<string>();
        for (int i = q; ; i++)
        {
            names.Add(t[i].S);
            t.RemoveRange(i, 2);
            i = Item(t, i, t.Count);
            if (i >= t.Count || t[i].U != ",") break;
        }
        Result r = Query(t, sc);
        if (r.Rows.Count > 0)
            for (int n = 0; n < names.Count; n++) sc.V[names[n]] = r.Rows[r.Rows.Count - 1][n];
    }

    void Create(List<Tok> t)
    {
        string what = t[1].U;
        if (what == "PROC" || what == "PROCEDURE" || what == "FUNCTION")
        {
            int n = Name(t, 2);
            string type = what != "FUNCTION" ? "P" : t.Exists(k => k.U == "RETURNS") && t[t.FindIndex(k => k.U == "RETURNS") + 1].U == "TABLE" ? "IF" : "FN";
            SqliteCommand cmd = new SqliteCommand("INSERT OR REPLACE INTO __PROCS (NAME, XTYPE, BODY) VALUES (@N, @X, @B)", conn);
            cmd.Parameters.AddWithValue("@N", t[n].S);
            cmd.Parameters.AddWithValue("@X", type);
            cmd.Parameters.AddWithValue("@B", Emit(t, 0, t.Count));
            cmd.ExecuteNonQuery();
            defs[t[n].S] = new string[] { type, Emit(t, 0, t.Count) };
            return;
        }
        if (what == "TABLE")
        {
            // Text columns compare case-insensitively, as under SQL Server's default collation.
            List<Tok> o = new List<Tok>();
            for (int i = 0, depth = 0, col = 0; i < t.Count; i++)
            {
                string u = t[i].U;
                o.Add(t[i]);
                if (u == "(" && ++depth == 1) col = 0;
                else if (u == ")") depth--;
                else if (depth == 1 && u == ",") col = 0;
                else if (depth == 1 && ++col == 2 && (u.Contains("CHAR") || u.Contains("TEXT")))
                {
                    if (i + 1 < t.Count && t[i + 1].U == "(")
                    {
                        int m = Match(t, i + 1);
                        if (t[i + 2].U != "MAX") o.AddRange(t.GetRange(i + 1, m - i));
                        i = m;
                    }
                    o.AddRange(Lex("COLLATE NOCASE"));
                }
            }
            t = o;
        }
        using (SqliteCommand cmd = Command(t, new Scope())) cmd.ExecuteNonQuery();
    }

    object Eval(List<Tok> expr, Scope sc)
    {
        Result r = Query(Lex("SELECT").Concat(expr, 0, expr.Count), sc);
        return r.Rows.Count > 0 ? r.Rows[0][0] : null;
    }

    Result Query(List<Tok> t, Scope sc)
    {
        using (SqliteCommand cmd = Command(t, sc))
        using (SqliteDataReader r = cmd.ExecuteReader())
        {
            Result res = new Result { Names = new string[r.FieldCount], Types = new string[r.FieldCount] };
            for (int i = 0; i < r.FieldCount; i++) { res.Names[i] = r.GetName(i); res.Types[i] = r.GetDataTypeName(i); }
            while (r.Read())
            {
                object[] row = new object[r.FieldCount];
                for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                res.Rows.Add(row);
            }
            res.Count = res.Rows.Count;
            return res;
        }
    }

    SqliteCommand Command(List<Tok> t, Scope sc)
    {
        List<Tok> x = Translate(t);
        SqliteCommand cmd = new SqliteCommand(Emit(x, 0, x.Count), conn);
        foreach (Tok k in x)
        {
            object v;
            if (k.K != K.Var || cmd.Parameters.Contains(k.S)) continue;
            if (!sc.V.TryGetValue(k.S, out v)) throw new Exception("Must declare the scalar variable \"" + k.S + "\".");
            cmd.Parameters.AddWithValue(k.S, v == null ? DBNull.Value : v is DateTime ? Text(v) : v is bool ? ((bool)v ? 1 : 0) : v is float ? (double)(float)v : v);
        }
        return cmd;
    }

    // ---- translation to SQLite ----

    List<Tok> Translate(List<Tok> t)
    {
        t = new List<Tok>(t);
        for (int i = 0; i < t.Count; i++)
        {
            string u = t[i].U;
            bool call = i + 1 < t.Count && t[i + 1].U == "(";
            if (u == "DBO" && i + 1 < t.Count && t[i + 1].U == ".") { t.RemoveRange(i, 2); i--; }
            else if (u == "WITH" && call && t[i + 2].U == "NOLOCK") { t.RemoveRange(i, Match(t, i + 1) - i + 1); i--; }
            else if (call && t[i].K == K.Id && defs.ContainsKey(t[i].S) && defs[t[i].S][0] != "P") { Expand(t, i); i--; }
            else if (u == "TOP" && In(t[i - 1].U, "SELECT", "DISTINCT"))
            {
                // SELECT TOP n ... becomes SELECT ... LIMIT n, at the end of its own (sub-)query.
                int n = t[i + 1].U == "(" ? 3 : 1, end = i + n + 1;
                Tok count = t[i + (n == 3 ? 2 : 1)];
                for (int depth = 0; end < t.Count; end++)
                    if (t[end].U == "(") depth++;
                    else if (t[end].U == ")" && --depth < 0) break;
                t.InsertRange(end, new Tok[] { new Tok(K.Id, "LIMIT"), count });
                t.RemoveRange(i, n + 1);
                i--;
            }
            else if (call && u == "ISNULL")
            {
                int close = Match(t, i + 1);
                List<List<Tok>> a = Args(t, i + 1);
                t[i] = new Tok(K.Id, "ifnull");
                // SQL Server's ISNULL returns the first argument's type. Here a cast is added only
                // when the replacement ends in a number literal, and it always casts to NUMERIC.
                if (a.Count == 2 && a[1][a[1].Count - 1].K == K.Num)
                {
                    // ISNULL(x, 0) keeps a number's type, so that it compares with '1' as a number.
                    t.InsertRange(close + 1, Lex("AS NUMERIC)"));
                    t.InsertRange(i, Lex("CAST("));
                }
            }
            else if (call && u == "CONVERT")
            {
                int close = Match(t, i + 1);
                // Any style other than 4 is dropped and the value is only cast, while SQL Server
                // formats dates according to each style it knows.
                List<List<Tok>> a = Args(t, i + 1);
                // Style 4 is dd.mm.yy.
                List<Tok> r = a.Count == 3 && a[2][0].S == "4"
                    ? Lex("(strftime('%d.%m.',").Concat(a[1]).Concat(Lex(")")).Concat(new List<Tok> { new Tok(K.Op, "||") })
                        .Concat(Lex("substr(strftime('%Y',")).Concat(a[1]).Concat(Lex("), 3))"))
                    : Lex("CAST(").Concat(a[1]).Concat(Lex("AS")).Concat(a[0]).Concat(Lex(")"));
                t.RemoveRange(i, close - i + 1);
                t.InsertRange(i, r);
                i--;
            }
            else if (call && u == "CAST")
            {
                int close = Match(t, i + 1), a = close;
                for (int depth = 0, j = i + 2; j < close; j++)
                {
                    depth += t[j].U == "(" ? 1 : t[j].U == ")" ? -1 : 0;
                    if (depth == 0 && t[j].U == "AS") { a = j; break; }
                }
                string ty = t[a + 1].U;
                bool text = ty.Contains("CHAR") || ty.Contains("TEXT");
                // DECIMAL, MONEY and other unlisted types become REAL, a binary floating value,
                // where SQL Server's DECIMAL and MONEY are exact. DATE and DATETIME become TEXT.
                ty = text || ty.Contains("DATE") ? "TEXT" : ty.Contains("INT") || ty == "BIT" ? "INTEGER"
                   : ty.Contains("BINARY") ? "BLOB" : ty == "NUMERIC" ? ty : "REAL";
                t.RemoveRange(a + 1, close - a - 1);
                t.Insert(a + 1, new Tok(K.Id, ty));
                if (text)
                {
                    // x + '' writes a float as SQL Server does: 36, not SQLite's 36.0.
                    t.InsertRange(a, Lex(", '')"));
                    t.InsertRange(i + 2, Lex("tsql_plus("));
                }
            }
            else if (call && u == "OBJECT_ID")
            {
                t.RemoveAt(i);
                t.InsertRange(i + 1, Lex("SELECT ID FROM SYSOBJECTS WHERE NAME ="));
            }
        }
        Plus(t);
        return t;
    }

    static List<List<Tok>> Args(List<Tok> t, int open)
    {
        List<List<Tok>> a = new List<List<Tok>>();
        int close = Match(t, open);
        for (int i = open + 1; i < close; )
        {
            int e = Item(t, i, close);
            a.Add(t.GetRange(i, e - i));
            i = e + 1;
        }
        return a;
    }

    // A user function call: an inline table function becomes its SELECT, a scalar function whose body
    // is SELECT @v = ... RETURN @v becomes that SELECT as a sub-query; parameters take the arguments.
    void Expand(List<Tok> t, int i)
    {
        string[] def = defs[t[i].S];
        List<Tok> f = Lex(def[1]);
        List<List<Tok>> args = Args(t, i + 1);
        int close = Match(t, i + 1), n = Name(f, 2);
        List<string> ps = new List<string>();
        foreach (List<Tok> p in Args(f, n + 1)) ps.Add(p[0].S.ToUpperInvariant());
        List<Tok> body;
        if (def[0] == "IF")
        {
            int r = f.FindIndex(k => k.U == "RETURN") + 1;
            body = f.GetRange(r, f.Count - r);
        }
        else
        {
            int s = f.FindIndex(k => k.U == "SELECT");
            while (!(f[s + 1].K == K.Var && f[s + 2].U == "=")) s = f.FindIndex(s + 1, k => k.U == "SELECT");
            body = Lex("SELECT").Concat(f, s + 3, Extent(f, s));
        }
        if (!(body[0].U == "(" && Match(body, 0) == body.Count - 1)) body = Lex("(").Concat(body).Concat(Lex(")"));
        for (int j = body.Count - 1; j >= 0; j--)
        {
            int a = body[j].K == K.Var ? ps.IndexOf(body[j].S.ToUpperInvariant()) : -1;
            if (a < 0) continue;
            body.RemoveAt(j);
            body.InsertRange(j, Lex("(").Concat(args[a]).Concat(Lex(")")));
        }
        t.RemoveRange(i, close - i + 1);
        t.InsertRange(i, body);
    }

    static bool EndsTerm(Tok k)
    {
        return k.K != K.Op && k.K != K.Id || k.U == ")" || k.K == K.Id && (!Words.Contains(k.U) || k.U == "END");
    }

    // First token of the additive term that ends at j, with what stands before it at the same level.
    static int TermStart(List<Tok> t, int j)
    {
        if (t[j].U == ")")
        {
            for (int d = 0; ; j--) if (t[j].U == ")") d++; else if (t[j].U == "(" && --d == 0) break;
            if (j > 0 && t[j - 1].K == K.Id && !Words.Contains(t[j - 1].U)) j--;
        }
        else if (t[j].U == "END")
            for (int d = 0; ; j--) if (t[j].U == "END") d++; else if (t[j].U == "CASE" && --d == 0) break;
        else
            while (j >= 2 && t[j - 1].U == ".") j -= 2;
        if (j >= 1 && In(t[j - 1].U, "*", "/", "%", "-"))
            return j >= 2 && EndsTerm(t[j - 2]) ? TermStart(t, j - 2) : t[j - 1].U == "-" ? j - 1 : j;
        return j;
    }

    // Last token of the term that starts at k.
    static int TermEnd(List<Tok> t, int k)
    {
        if (t[k].U == "-") k++;
        if (t[k].U == "(") k = Match(t, k);
        else if (t[k].U == "CASE")
            for (int d = 0; ; k++) { if (t[k].U == "CASE") d++; else if (t[k].U == "END" && --d == 0) break; }
        else
        {
            while (k + 2 < t.Count && t[k + 1].U == ".") k += 2;
            if (k + 1 < t.Count && t[k + 1].U == "(" && t[k].K == K.Id) k = Match(t, k + 1);
        }
        return k + 1 < t.Count && In(t[k + 1].U, "*", "/", "%") ? TermEnd(t, k + 2) : k;
    }

    // a + b + c becomes tsql_plus(a, b, c): T-SQL's '+' both adds and joins strings.
    static void Plus(List<Tok> t)
    {
        for (int i; (i = t.FindIndex(k => k.K == K.Op && k.S == "+")) >= 0; )
        {
            int s = TermStart(t, i - 1), e = TermEnd(t, i + 1);
            t[i] = new Tok(K.Op, ",");
            while (e + 1 < t.Count && t[e + 1].U == "+") { t[e + 1] = new Tok(K.Op, ","); e = TermEnd(t, e + 2); }
            t.Insert(e + 1, new Tok(K.Op, ")"));
            t.InsertRange(s, Lex("tsql_plus("));
        }
    }
}

static class TokList
{
    public static List<Tok> Concat(this List<Tok> a, List<Tok> b, int from, int to)
    {
        List<Tok> r = new List<Tok>(a);
        r.AddRange(b.GetRange(from, to - from));
        return r;
    }
    public static List<Tok> Concat(this List<Tok> a, List<Tok> b) { return a.Concat(b, 0, b.Count); }
}
