// TSql.cs: the T-SQL side of the stand-in: a tokenizer, a statement splitter (T-SQL needs no
// semicolons between statements) and Tx, which rewrites one statement into PostgreSQL SQL: names
// folded to lower case (their spelling kept for result columns), T-SQL syntax and functions mapped,
// parameters and variables turned into positional $n parameters.
using System.Security.Cryptography;
using System.Text;

namespace SqlStandIn;

enum T { Word, Quoted, Str, Num, Bin, Var, Sym, Raw }

sealed record Tok(T Kind, string Text)
{
    public bool Is(string w) => Kind == T.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] ws) => Kind == T.Word && ws.Any(w => string.Equals(Text, w, StringComparison.OrdinalIgnoreCase));
    public bool Sym(string s) => Kind == T.Sym && Text == s;
    public bool Ident => Kind is T.Word or T.Quoted;
    public string Lower => Text.ToLowerInvariant();
    public static Tok R(string s) => new(T.Raw, s);
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var o = new List<Tok>();
        int i = 0, n = s.Length;
        string Delimited(char close, int from)
        {
            var sb = new StringBuilder();
            int j = from;
            for (; j < n; j++)
            {
                if (s[j] == close) { if (j + 1 < n && s[j + 1] == close) { sb.Append(close); j++; continue; } break; }
                sb.Append(s[j]);
            }
            i = j + 1;
            return sb.ToString();
        }
        while (i < n)
        {
            char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && d == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && d == '*')
            {
                int depth = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { i += 2; if (--depth == 0) break; }
                    else i++;
                }
                continue;
            }
            if (c == '[') { o.Add(new(T.Quoted, Delimited(']', i + 1))); continue; }
            if (c == '"') { o.Add(new(T.Quoted, Delimited('"', i + 1))); continue; }
            if (c == '\'') { o.Add(new(T.Str, Delimited('\'', i + 1))); continue; }
            if ((c == 'N' || c == 'n') && d == '\'') { o.Add(new(T.Str, Delimited('\'', i + 2))); continue; }
            if (c == '0' && (d == 'x' || d == 'X'))
            {
                int j = i + 2;
                while (j < n && Uri.IsHexDigit(s[j])) j++;
                o.Add(new(T.Bin, s[(i + 2)..j])); i = j; continue;
            }
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
            {
                int j = i;
                while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                if (j + 1 < n && (s[j] == 'e' || s[j] == 'E') && (char.IsDigit(s[j + 1]) || (s[j + 1] is '+' or '-' && j + 2 < n && char.IsDigit(s[j + 2]))))
                {
                    j += 2;
                    while (j < n && char.IsDigit(s[j])) j++;
                }
                o.Add(new(T.Num, s[i..j])); i = j; continue;
            }
            if (c == '@' || c == '_' || c == '#' || char.IsLetter(c))
            {
                int j = i + 1;
                while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '@' or '#' or '$')) j++;
                o.Add(new(c == '@' ? T.Var : T.Word, s[i..j])); i = j; continue;
            }
            var two = s.Substring(i, Math.Min(2, n - i));
            if (two is "<>" or "!=" or "<=" or ">=") { o.Add(new(T.Sym, two)); i += 2; continue; }
            if (two is "!<" or "!>") { o.Add(new(T.Sym, two == "!<" ? ">=" : "<=")); i += 2; continue; }
            o.Add(new(T.Sym, c.ToString())); i++;
        }
        return o;
    }
}

abstract record Stmt;
sealed record Simple(List<Tok> T) : Stmt;
sealed record IfStmt(List<Tok> Cond, Stmt? Then, Stmt? Else) : Stmt;
sealed record Block(List<Stmt> Body) : Stmt;

/// <summary>Splits a batch into statements, IF/ELSE and BEGIN...END blocks.</summary>
static class Parser
{
    static readonly HashSet<string> Starters = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "insert", "update", "delete", "declare", "set", "if", "else", "begin", "end", "create", "alter", "drop",
        "exec", "execute", "commit", "rollback", "save", "print", "return", "use", "truncate", "raiserror", "throw", "go", "while", "merge",
    };
    static readonly HashSet<string> Objects = new(StringComparer.OrdinalIgnoreCase)
    {
        "table", "view", "index", "unique", "clustered", "nonclustered", "database", "schema", "procedure", "proc", "function",
        "trigger", "or", "type", "sequence", "statistics", "user", "login", "role",
    };

    public static List<Stmt> Parse(List<Tok> t)
    {
        var list = new List<Stmt>();
        int i = 0;
        while (One(t, ref i) is { } s) list.Add(s);
        if (i < t.Count) throw new TsqlError(156, $"Incorrect syntax near the keyword '{t[i].Text}'.");
        return list;
    }

    static Stmt? One(List<Tok> t, ref int i)
    {
        while (i < t.Count && t[i].Sym(";")) i++;
        if (i >= t.Count || t[i].IsAny("end", "else")) return null;
        if (t[i].Is("if"))
        {
            i++;
            var cond = Collect(t, ref i, true);
            var then = One(t, ref i);
            int j = i;
            while (j < t.Count && t[j].Sym(";")) j++;
            Stmt? els = null;
            if (j < t.Count && t[j].Is("else")) { i = j + 1; els = One(t, ref i); }
            return new IfStmt(cond, then, els);
        }
        if (t[i].Is("begin") && !(i + 1 < t.Count && t[i + 1].IsAny("tran", "transaction", "distributed")))
        {
            i++;
            var body = new List<Stmt>();
            while (One(t, ref i) is { } s) body.Add(s);
            if (i < t.Count && t[i].Is("end")) i++;
            return new Block(body);
        }
        if (t[i].IsAny("create", "alter") && TakesRest(t, i))
        {
            var all = t.GetRange(i, t.Count - i);
            i = t.Count;
            return new Simple(all);
        }
        return new Simple(Collect(t, ref i, false));
    }

    // CREATE VIEW/PROCEDURE/FUNCTION/TRIGGER must be alone in its batch: it takes the rest.
    static bool TakesRest(List<Tok> t, int i)
    {
        int j = i + 1;
        if (j + 1 < t.Count && t[j].Is("or")) j += 2;
        return j < t.Count && t[j].IsAny("view", "procedure", "proc", "function", "trigger");
    }

    static List<Tok> Collect(List<Tok> t, ref int i, bool cond)
    {
        int start = i, depth = 0, cases = 0;
        bool sawSelect = false, sawSet = false;
        string first = t[start].Lower;
        for (; i < t.Count; i++)
        {
            var k = t[i];
            if (k.Sym("(")) { depth++; continue; }
            if (k.Sym(")")) { depth--; continue; }
            if (depth > 0) continue;
            if (k.Sym(";")) break;
            if (k.Kind != T.Word) continue;
            if (k.Is("case")) { cases++; continue; }
            if (k.Is("end") && cases > 0) { cases--; continue; }
            if (i > start && cases == 0 && Starts(t, i, first, cond, sawSelect, sawSet)) break;
            if (k.IsAny("select", "values")) sawSelect = true;
            if (k.Is("set")) sawSet = true;
        }
        return t.GetRange(start, i - start);
    }

    static bool Starts(List<Tok> t, int i, string first, bool cond, bool sawSelect, bool sawSet)
    {
        var k = t[i];
        var prev = t[i - 1];
        if (!Starters.Contains(k.Text) || prev.Is("on")) return false;
        if (cond) return true;
        return k.Lower switch
        {
            "select" => !(prev.IsAny("union", "all", "except", "intersect", "as") || (first is "insert" or "with" && !sawSelect)),
            "set" => !((first == "update" && !sawSet) || prev.IsAny("delete", "update") || first == "alter"),
            "insert" or "update" or "delete" => !(first == "with" && !sawSelect),
            "create" or "alter" or "drop" => i + 1 < t.Count && Objects.Contains(t[i + 1].Text),
            _ => true,
        };
    }
}

/// <summary>Rewrites one T-SQL statement into PostgreSQL SQL with positional parameters.</summary>
sealed class Tx(Func<string, Param?> resolve, Func<string, string> global)
{
    public readonly List<Param> Params = [];
    readonly Dictionary<string, int> paramIndex = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Spelling of names written after AS in the statement, and of all names in it, by lower-case name.</summary>
    public readonly Dictionary<string, string> Aliases = [], Idents = [];

    public string Sql(List<Tok> t) => Join(Rewrite(t));

    public static string Join(IEnumerable<Tok> toks)
    {
        var sb = new StringBuilder();
        Tok? prev = null;
        foreach (var k in toks)
        {
            if (prev != null && !(k.Sym(",") || k.Sym(")") || k.Sym(".") || prev.Sym("(") || prev.Sym("."))) sb.Append(' ');
            sb.Append(k.Text);
            prev = k;
        }
        return sb.ToString();
    }

    public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";

    /// <summary>PostgreSQL keeps 63 bytes of a name: longer ones get a stable hashed ending.</summary>
    public static string Short(string lower) => Encoding.UTF8.GetByteCount(lower) <= 63 ? lower
        : lower[..Math.Min(lower.Length, 48)] + "_" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(lower)))[..8].ToLowerInvariant();

    public static string QuoteName(string lower) => "\"" + Short(lower).Replace("\"", "\"\"") + "\"";

    /// <summary>Index of the parenthesis closing the one at <paramref name="open"/>.</summary>
    public static int Close(List<Tok> t, int open)
    {
        int d = 0;
        for (int j = open; j < t.Count; j++)
        {
            if (t[j].Sym("(")) d++;
            else if (t[j].Sym(")") && --d == 0) return j;
        }
        throw new TsqlError(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>The comma-separated ranges [start, end) at depth 0 between <paramref name="from"/> and <paramref name="to"/>.</summary>
    public static List<(int S, int E)> Split(List<Tok> t, int from, int to)
    {
        var r = new List<(int, int)>();
        int d = 0, s = from;
        for (int j = from; j < to; j++)
        {
            if (t[j].Sym("(")) d++;
            else if (t[j].Sym(")")) d--;
            else if (d == 0 && t[j].Sym(",")) { r.Add((s, j)); s = j + 1; }
        }
        if (to > s) r.Add((s, to));
        return r;
    }

    public static List<Tok> Range(List<Tok> t, (int S, int E) r) => t.GetRange(r.S, r.E - r.S);

    /// <summary>A T-SQL type name (and its arguments) as a PostgreSQL type.</summary>
    public static string TypeName(string name, string arg) => name switch
    {
        "bit" or "tinyint" or "smallint" => "smallint",
        "int" or "integer" => "integer",
        "bigint" => "bigint",
        "decimal" or "numeric" or "dec" => arg == "" ? "numeric(18,0)" : $"numeric({arg})",
        "money" => "numeric(19,4)",
        "smallmoney" => "numeric(10,4)",
        "float" => arg != "" && int.TryParse(arg, out var f) && f <= 24 ? "real" : "double precision",
        "real" => "real",
        "datetime" or "smalldatetime" => "timestamp",
        "datetime2" => arg == "" || int.Parse(arg) >= 6 ? "timestamp" : $"timestamp({arg})",
        "date" => "date",
        "time" => "time",
        "datetimeoffset" => "timestamptz",
        "varchar" or "nvarchar" => arg is "" or "max" ? "text" : $"varchar({arg})",
        "char" or "nchar" => arg == "" ? "char(1)" : $"char({arg})",
        "text" or "ntext" or "xml" or "sql_variant" => "text",
        "sysname" => "varchar(128)",
        "binary" or "varbinary" or "image" or "rowversion" or "timestamp" => "bytea",
        "uniqueidentifier" => "uuid",
        _ => name,
    };

    /// <summary>The type of a column: strings get the case-insensitive collation of catalog.sql.</summary>
    public static string ColumnType(List<Tok> t, int s, int e)
    {
        var ty = MapType(t, s, e);
        return ty.StartsWith("varchar") || ty.StartsWith("char") || ty == "text" ? ty + " COLLATE sys.ci" : ty;
    }

    /// <summary>Maps the type written in t[s..e).</summary>
    public static string MapType(List<Tok> t, int s, int e)
    {
        string arg = s + 1 < e && t[s + 1].Sym("(") ? string.Concat(t.GetRange(s + 2, Close(t, s + 1) - s - 2).Select(x => x.Text)).ToLowerInvariant() : "";
        // Types map loosely here. Bit and tinyint become smallint, so a bit column accepts any
        // small integer and a tinyint column accepts values outside 0 to 255; SQL Server narrows
        // the first and rejects the second. Datetime and smalldatetime keep microseconds instead
        // of being rounded, and datetime2 keeps at most 6 fractional digits where SQL Server keeps
        // up to 7. Rowversion and timestamp become plain bytea that nothing fills in, and xml and
        // sql_variant become text without checks.
        return TypeName(t[s].Lower, arg);
    }

    /// <summary>
    /// A CONVERT style that is missing from this table, or written as more than one token, is
    /// ignored and the value is cast plainly, whereas SQL Server formats by that style.
    /// </summary>
    static readonly Dictionary<string, string> DateStyles = new()
    {
        ["1"] = "MM/DD/YY", ["101"] = "MM/DD/YYYY", ["102"] = "YYYY.MM.DD", ["3"] = "DD/MM/YY", ["103"] = "DD/MM/YYYY", ["104"] = "DD.MM.YYYY",
        ["105"] = "DD-MM-YYYY", ["108"] = "HH24:MI:SS", ["110"] = "MM-DD-YYYY", ["111"] = "YYYY/MM/DD", ["112"] = "YYYYMMDD",
        ["20"] = "YYYY-MM-DD HH24:MI:SS", ["120"] = "YYYY-MM-DD HH24:MI:SS", ["21"] = "YYYY-MM-DD HH24:MI:SS.MS",
        ["121"] = "YYYY-MM-DD HH24:MI:SS.MS", ["23"] = "YYYY-MM-DD", ["126"] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS", ["127"] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS",
    };

    /// <summary>Records a name's spelling and returns it as PostgreSQL writes it.</summary>
    string Ident(Tok k, bool alias, bool call = false)
    {
        var low = Short(k.Lower);
        if (!call) { Idents.TryAdd(low, k.Text); if (alias) Aliases.TryAdd(low, k.Text); }
        return k.Kind == T.Quoted || low.Length != k.Text.Length ? QuoteName(low) : k.Text;
    }

    string Var(string v)
    {
        if (v.StartsWith("@@")) return global(v[2..].ToLowerInvariant());
        if (paramIndex.TryGetValue(v, out var n)) return "$" + n;
        var p = resolve(v) ?? throw new TsqlError(137, $"Must declare the scalar variable \"{v}\".");
        Params.Add(p);
        paramIndex[v] = Params.Count;
        return "$" + Params.Count;
    }

    public List<Tok> Rewrite(List<Tok> src)
    {
        var t = new List<Tok>(src);
        var o = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            var nx = i + 1 < t.Count ? t[i + 1] : null;
            bool afterAs = i > 0 && t[i - 1].Is("as");
            switch (k.Kind)
            {
                case T.Str: o.Add(Tok.R(Quote(k.Text))); continue;
                case T.Bin: o.Add(Tok.R($"'\\x{k.Text}'::bytea")); continue;
                case T.Var: o.Add(Tok.R(Var(k.Text))); continue;
                case T.Quoted: o.Add(Tok.R(Ident(k, afterAs, nx?.Sym("(") == true))); continue;
                case T.Word: break;
                default: o.Add(k); continue;
            }
            bool call = nx?.Sym("(") == true;
            if (call && Call(t, ref i, o)) continue;
            if (!call)
            {
                switch (k.Lower)
                {
                    case "select": Top(t, i, o); break;
                    // Bracket patterns such as [a-c] or [^x] match literally here, since
                    // PostgreSQL LIKE knows only % and _, and the case-insensitive match ignores
                    // whatever collation the column has.
                    case "like": // case-insensitive, on a collation PostgreSQL allows LIKE on
                        bool not = o.Count > 0 && o[^1].Text.Equals("not", StringComparison.OrdinalIgnoreCase);
                        if (not) o.RemoveAt(o.Count - 1);
                        o.Add(Tok.R(not ? "COLLATE \"und-x-icu\" NOT ILIKE" : "COLLATE \"und-x-icu\" ILIKE"));
                        continue;
                    case "current_timestamp": o.Add(Tok.R("localtimestamp")); continue;
                    case "clustered" or "nonclustered": continue;
                    case "outer" or "cross" when nx?.Is("apply") == true: Apply(t, i, o); i++; continue;
                    case "order" when nx?.Is("by") == true: Nulls(t, i + 2); break;
                    case "information_schema" when i + 2 < t.Count && t[i + 1].Sym("."):
                        o.Add(Tok.R("sys.information_schema_" + t[i + 2].Lower)); i += 2; continue;
                }
            }
            else if (k.IsAny("with", "option")) { i = Close(t, i + 1); continue; } // table hints, index options
            o.Add(Tok.R(Ident(k, afterAs, call)));
        }
        return o;
    }

    /// <summary>Function calls that need more than the helper functions in catalog.sql.</summary>
    bool Call(List<Tok> t, ref int i, List<Tok> o)
    {
        int open = i + 1, close = Close(t, open);
        // ISNULL becomes coalesce, whose result type follows type precedence rather than the first
        // argument's type as in SQL Server. LOG with a base and RAND with a seed fail here,
        // because ln takes one argument and random takes none.
        string? rename = t[i].Lower switch
        {
            "isnull" => "coalesce", "log" => "ln", "atn2" => "atan2", "rand" => "random", "count_big" => "count", "sum" => "sys.tsum",
            "getdate" or "sysdatetime" => "sys.getdate", "replace" => "sys.replace", _ => null,
        };
        if (rename != null) { o.Add(Tok.R(rename)); return true; }
        switch (t[i].Lower)
        {
            case "count": // COUNT is int in T-SQL, bigint in PostgreSQL
            {
                int end = close;
                if (end + 2 < t.Count && t[end + 1].Is("over") && t[end + 2].Sym("(")) end = Close(t, end + 2);
                o.Add(Tok.R("CAST(count"));
                o.AddRange(Rewrite(t.GetRange(open, end - open + 1)));
                o.Add(Tok.R("AS integer)"));
                i = end;
                return true;
            }
            case "cast":
            {
                int at = -1, d = 0;
                for (int j = open + 1; j < close; j++)
                {
                    if (t[j].Sym("(")) d++;
                    else if (t[j].Sym(")")) d--;
                    else if (d == 0 && t[j].Is("as")) at = j;
                }
                if (at < 0) return false;
                o.Add(Tok.R("CAST("));
                o.AddRange(Rewrite(t.GetRange(open + 1, at - open - 1)));
                o.Add(Tok.R("AS " + MapType(t, at + 1, close) + ")"));
                i = close;
                return true;
            }
            case "convert": // CONVERT(type, expr[, style])
            {
                var a = Split(t, open + 1, close);
                if (a.Count < 2) return false;
                string ty = MapType(t, a[0].S, a[0].E);
                var expr = Rewrite(Range(t, a[1]));
                string? fmt = a.Count > 2 && a[2].E - a[2].S == 1 ? DateStyles.GetValueOrDefault(t[a[2].S].Text) : null;
                bool toText = ty.StartsWith("varchar") || ty.StartsWith("char") || ty == "text";
                o.Add(Tok.R(fmt == null ? "CAST(" : toText ? "CAST(to_char(" : "CAST(to_timestamp("));
                o.AddRange(expr);
                o.Add(Tok.R((fmt == null ? "" : $", '{fmt}')") + " AS " + ty + ")"));
                i = close;
                return true;
            }
            case "dateadd" or "datediff" or "datepart" or "datename":
                if (t[open + 1].Ident && t[open + 2].Sym(",")) t[open + 1] = new Tok(T.Str, t[open + 1].Lower);
                return false;
        }
        return false;
    }

    /// <summary>SELECT [DISTINCT] TOP (n) becomes LIMIT n at the end of that SELECT.</summary>
    static void Top(List<Tok> t, int i, List<Tok> o)
    {
        int j = i + 1;
        if (j < t.Count && t[j].IsAny("distinct", "all")) j++;
        if (j + 1 >= t.Count || !t[j].Is("top")) return;
        int argEnd = t[j + 1].Sym("(") ? Close(t, j + 1) : j + 1;
        var arg = t.GetRange(j + 1, argEnd - j);
        t.RemoveRange(j, argEnd - j + 1);
        if (j < t.Count && t[j].Is("percent")) // TOP 100 PERCENT (old views with ORDER BY) limits nothing
        {
            t.RemoveAt(j);
            if (arg.Any(x => x.Kind == T.Num && x.Text == "100")) return;
            throw new TsqlError(102, "TOP ... PERCENT is not supported by the stand-in.");
        }
        int d = 0, e = i + 1;
        bool setOp = false, afterSetOp = i > 0 && t[i - 1].IsAny("union", "all", "except", "intersect");
        for (; e < t.Count; e++)
        {
            if (t[e].Sym("(")) d++;
            else if (t[e].Sym(")")) { if (d == 0) break; d--; }
            else if (d == 0 && t[e].IsAny("union", "except", "intersect")) { setOp = true; break; }
            else if (d == 0 && (t[e].Sym(";") || (afterSetOp && t[e].Is("order")))) break; // ORDER BY after a UNION sorts it all
        }
        bool wrap = setOp || afterSetOp;
        var ins = new List<Tok> { new(T.Word, "LIMIT") };
        ins.AddRange(arg);
        if (wrap) ins.Add(new(T.Sym, ")"));
        t.InsertRange(e, ins);
        if (wrap) o.Add(new(T.Sym, "("));
    }

    /// <summary>OUTER APPLY becomes LEFT JOIN LATERAL ... ON true, CROSS APPLY becomes CROSS JOIN LATERAL.</summary>
    static void Apply(List<Tok> t, int i, List<Tok> o)
    {
        bool outer = t[i].Is("outer");
        o.Add(Tok.R(outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL"));
        if (!outer) return;
        int j = i + 2;
        while (j + 1 < t.Count && t[j + 1].Sym(".")) j += 2;
        if (j < t.Count && t[j].Sym("(")) j = Close(t, j) + 1;
        else if (++j < t.Count && t[j].Sym("(")) j = Close(t, j) + 1;
        if (j < t.Count && t[j].Is("as")) j++;
        if (j < t.Count && t[j].Ident && !t[j].IsAny("where", "left", "right", "inner", "join", "outer", "cross", "full", "group", "order", "on")) j++;
        t.Insert(j, Tok.R("ON true"));
    }

    /// <summary>SQL Server sorts NULL first in ascending order, PostgreSQL last: say it for each ORDER BY item.</summary>
    static void Nulls(List<Tok> t, int s)
    {
        int d = 0, e = s;
        var ends = new List<int>();
        for (; e < t.Count; e++)
        {
            var k = t[e];
            if (k.Sym("(")) d++;
            else if (k.Sym(")")) { if (d == 0) break; d--; }
            else if (d == 0 && k.Sym(",")) ends.Add(e);
            else if (d == 0 && (k.Sym(";") || k.IsAny("offset", "limit", "for", "option", "union", "except", "intersect", "rows", "range"))) break;
        }
        ends.Add(e);
        for (int x = ends.Count - 1; x >= 0; x--)
            t.Insert(ends[x], Tok.R(t[ends[x] - 1].Is("desc") ? "NULLS LAST" : "NULLS FIRST"));
    }

    // ---- DDL ----

    /// <summary>Name of the last part of a qualified name starting at s; e is set past it.</summary>
    static Tok LastPart(List<Tok> t, int s, out int e)
    {
        e = s;
        while (e + 2 < t.Count && t[e + 1].Sym(".")) e += 2;
        return t[e++];
    }

    /// <summary>A column definition: name, type, then IDENTITY and constraints.</summary>
    string ColumnDef(List<Tok> def, List<(string L, string Name, string? Kind)> names)
    {
        var col = def[0];
        int te = 2;
        if (te < def.Count && def[te].Sym("(")) te = Close(def, te) + 1;
        string tsqlType = def[1].Lower;
        names.Add((Short(col.Lower), col.Text, tsqlType is "tinyint" or "smallint" ? tsqlType : null));
        var rest = new List<Tok>();
        for (int j = te; j < def.Count; j++)
        {
            if (def[j].Is("identity"))
            {
                rest.Add(Tok.R("GENERATED BY DEFAULT AS IDENTITY"));
                if (j + 1 < def.Count && def[j + 1].Sym("("))
                {
                    var a = Split(def, j + 2, Close(def, j + 1));
                    if (a.Count == 2) rest.Add(Tok.R($"(START WITH {Join(Range(def, a[0]))} INCREMENT BY {Join(Range(def, a[1]))})"));
                    j = Close(def, j + 1);
                }
                continue;
            }
            // ROWGUIDCOL, SPARSE and FILESTREAM have no effect here. COLLATE is dropped too, so
            // every string column gets sys.ci whatever collation was declared.
            if (def[j].IsAny("rowguidcol", "sparse", "filestream")) continue;
            if (def[j].Is("collate")) { j++; continue; }
            rest.Add(def[j]);
        }
        return QuoteName(col.Lower) + " " + ColumnType(def, 1, te) + " " + Sql(rest);
    }

    public string CreateTable(List<Tok> t, List<(string L, string Name, string? Kind)> names)
    {
        var table = LastPart(t, 2, out int p);
        if (p >= t.Count || !t[p].Sym("(")) throw new TsqlError(102, "Incorrect syntax in CREATE TABLE.");
        names.Add((Short(table.Lower), table.Text, null));
        var parts = new List<string>();
        foreach (var r in Split(t, p + 1, Close(t, p)))
        {
            var def = Range(t, r);
            parts.Add(def[0].IsAny("constraint", "primary", "unique", "foreign", "check", "index") ? Sql(def) : ColumnDef(def, names));
        }
        return $"CREATE TABLE {Sql(t.GetRange(2, p - 2))} ({string.Join(", ", parts)})";
    }

    public List<string> AlterTable(List<Tok> t, List<(string L, string Name, string? Kind)> names)
    {
        LastPart(t, 2, out int j);
        string table = Sql(t.GetRange(2, j - 2));
        if (t[j].Is("with")) j++;
        // In SQL Server, WITH CHECK CHECK CONSTRAINT checks existing rows again and NOCHECK
        // CONSTRAINT disables the constraint; here both leave the constraint enforced and
        // unchanged.
        if (t[j].IsAny("check", "nocheck") && t[j + 1].Is("constraint")) return []; // enabling constraints: nothing to do
        if (t[j].IsAny("check", "nocheck")) j++;
        var act = t[j].Lower;
        int r0 = j + 1;
        if (act == "add" && !t[r0].IsAny("constraint", "primary", "unique", "foreign", "check"))
            return [$"ALTER TABLE {table} " + string.Join(", ", Split(t, r0, t.Count).Select(r => "ADD COLUMN " + ColumnDef(Range(t, r), names)))];
        if (act == "alter" && t[r0].Is("column"))
        {
            var col = QuoteName(t[r0 + 1].Lower);
            int te = r0 + 3;
            if (te < t.Count && t[te].Sym("(")) te = Close(t, te) + 1;
            string ty = MapType(t, r0 + 2, te);
            bool notNull = t.Skip(te).Any(x => x.Is("not"));
            return [$"ALTER TABLE {table} ALTER COLUMN {col} TYPE {ColumnType(t, r0 + 2, te)} USING {col}::{ty}, ALTER COLUMN {col} {(notNull ? "SET" : "DROP")} NOT NULL"];
        }
        var tail = t.GetRange(j, t.Count - j);
        return [$"ALTER TABLE {table} {Sql(tail)}"];
    }

    /// <summary>Index names are per table in SQL Server but per schema in PostgreSQL: prefix the table.</summary>
    public static string IndexName(string table, string index) => QuoteName(table.ToLowerInvariant() + "_" + index.ToLowerInvariant());

    public string CreateIndex(List<Tok> t)
    {
        var tt = t.Where(x => !x.IsAny("clustered", "nonclustered")).ToList();
        int ix = tt.FindIndex(x => x.Is("index"));
        var name = tt[ix + 1];
        var table = LastPart(tt, ix + 3, out int p);
        int close = Close(tt, p);
        var rest = tt.GetRange(p, tt.Count - p);
        int end = rest.Count;
        if (end >= 2 && rest[end - 2].Is("on") && rest[end - 1].Ident) end -= 2; // ON [PRIMARY]
        return $"CREATE {(tt[1].Is("unique") ? "UNIQUE " : "")}INDEX {IndexName(table.Text, name.Text)} ON {Sql(tt.GetRange(ix + 3, p - ix - 3))} {Sql(rest.GetRange(0, end))}";
    }

    public string DropIndex(List<Tok> t)
    {
        int j = 2;
        string ifExists = "";
        if (t[j].Is("if")) { ifExists = "IF EXISTS "; j += 2; }
        var name = t[j];
        if (!t[j + 1].Is("on")) throw new TsqlError(102, "DROP INDEX needs ON table.");
        var table = LastPart(t, j + 2, out int e);
        string schema = e - (j + 2) >= 3 ? QuoteName(t[e - 3].Lower) + "." : "";
        return $"DROP INDEX {ifExists}{schema}{IndexName(table.Text, name.Text)}";
    }

    /// <summary>CREATE [OR ALTER] VIEW / ALTER VIEW: PostgreSQL replaces by dropping first.</summary>
    public List<string> CreateView(List<Tok> t, out Tok view)
    {
        int v = t.FindIndex(x => x.Is("view"));
        bool replace = t[0].Is("alter") || t[1].Is("or");
        view = LastPart(t, v + 1, out int e);
        string name = Sql(t.GetRange(v + 1, e - v - 1));
        Aliases.TryAdd(Short(view.Lower), view.Text);
        int at = e;
        while (at < t.Count && !t[at].Is("as")) at++;
        string cols = at > e && t[e].Sym("(") ? Sql(t.GetRange(e, Close(t, e) - e + 1)) : "";
        var sql = $"CREATE VIEW {name} {cols} AS {Sql(t.GetRange(at + 1, t.Count - at - 1))}";
        // PostgreSQL refuses DROP VIEW while other views depend on the view, so ALTER VIEW or
        // CREATE OR ALTER VIEW of such a view fails here, whereas SQL Server alters it in place.
        return replace ? [$"DROP VIEW IF EXISTS {name}", sql] : [sql];
    }
}
