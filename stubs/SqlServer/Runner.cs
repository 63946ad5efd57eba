// Runner.cs: runs the statements of one request (a SQL batch or an sp_executesql call) on the
// session's PostgreSQL connection and writes their results as TDS tokens: result sets with SQL
// Server column types, row counts, transactions, variables, IF/EXEC, DDL. Catalog keeps the
// original spelling of names, loaded from and saved in sys.names.
using System.Collections.Concurrent;
using System.Globalization;
using Npgsql;
using NpgsqlTypes;

namespace SqlStandIn;

static class Catalog
{
    static readonly ConcurrentDictionary<string, (string Name, string? Kind)> names = new();

    /// <summary>Creates the stand-in's own objects (catalog.sql) and loads the names.</summary>
    public static async Task Prepare(string cs)
    {
        await using var c = new NpgsqlConnection(cs);
        await c.OpenAsync();
        await using (var cmd = new NpgsqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.sql")), c))
            await cmd.ExecuteNonQueryAsync();
        await using var q = new NpgsqlCommand("SELECT lname, name, kind FROM sys.names", c);
        await using var r = await q.ExecuteReaderAsync();
        while (await r.ReadAsync()) names[r.GetString(0)] = (r.GetString(1), r.IsDBNull(2) ? null : r.GetString(2));
    }

    public static string? Name(string lower) => names.TryGetValue(lower, out var v) ? v.Name : null;
    public static string? Kind(string lower) => names.TryGetValue(lower, out var v) ? v.Kind : null;

    /// <summary>Remembers names from DDL: table and column definitions win, others only fill gaps.
    /// Saved in the request's transaction, so a rolled-back DDL forgets them again after a restart.</summary>
    public static void Learn(Session s, IReadOnlyCollection<(string L, string Name, string? Kind)> items, bool overwrite)
    {
        if (items.Count == 0) return;
        foreach (var (l, name, kind) in items)
            if (overwrite) names[l] = (name, kind); else names.TryAdd(l, (name, kind));
        s.NonQuery("INSERT INTO sys.names SELECT DISTINCT ON (l) * FROM unnest($1, $2, $3) AS x(l, n, k) ON CONFLICT (lname) DO "
            + (overwrite ? "UPDATE SET name = excluded.name, kind = excluded.kind" : "NOTHING"),
            [new Param("", items.Select(x => x.L).ToArray(), NpgsqlDbType.Array | NpgsqlDbType.Text),
             new Param("", items.Select(x => x.Name).ToArray(), NpgsqlDbType.Array | NpgsqlDbType.Text),
             new Param("", items.Select(x => x.Kind).ToArray(), NpgsqlDbType.Array | NpgsqlDbType.Text)]);
    }

    public static void Forget() => names.Clear();
}

sealed class Runner(Session s, TdsWriter w, Dictionary<string, Param>? args, bool rpc)
{
    readonly Dictionary<string, (Param P, string Type)> vars = new(StringComparer.OrdinalIgnoreCase);
    long lastDone = -1;
    /// <summary>Set when the batch itself began or ended a transaction, which ends the request's savepoint.</summary>
    public bool SavepointGone;

    public void Batch(string sql)
    {
        foreach (var st in Parser.Parse(Lexer.Lex(sql))) Run(st);
    }

    void Run(Stmt st)
    {
        switch (st)
        {
            case Block b: foreach (var x in b.Body) Run(x); break;
            case IfStmt f:
                if (Bool(f.Cond)) { if (f.Then != null) Run(f.Then); }
                else if (f.Else != null) Run(f.Else);
                break;
            case Simple x when x.T.Count > 0: Simple(x.T); break;
        }
    }

    Tx NewTx() => new(name => args?.GetValueOrDefault(name) ?? (vars.TryGetValue(name, out var v) ? v.P : null), Global);

    string Global(string name) => name switch
    {
        "rowcount" => s.LastRowCount.ToString(CultureInfo.InvariantCulture),
        "identity" => "sys.scope_identity()",
        "trancount" => s.TranCount.ToString(CultureInfo.InvariantCulture),
        "version" => Tx.Quote("Microsoft SQL Server 2016 (SP1) - 13.0.4001.0 (X64) (SQL Server stand-in on PostgreSQL)"),
        "spid" => s.Spid.ToString(CultureInfo.InvariantCulture),
        "servername" or "servicename" => Tx.Quote(TdsWriter.ServerName),
        "language" => "'us_english'",
        "error" or "options" or "procid" or "fetch_status" or "nestlevel" => "0",
        "max_precision" => "38",
        _ => throw new TsqlError(137, $"The stand-in does not know @@{name}."),
    };

    void Done(int curCmd, long rows, bool count)
    {
        lastDone = w.Length + 1;
        w.Done(rpc ? (byte)0xFF : (byte)0xFD, 0x01 | (count && !s.NoCount ? 0x10 : 0), curCmd, Math.Max(rows, 0));
    }

    /// <summary>Ends the reply: the last DONE of a batch loses its MORE bit; an RPC gets RETURNSTATUS and DONEPROC.</summary>
    public void Finish(bool failed)
    {
        if (rpc) { if (!failed) w.ReturnStatus(0); w.Done(0xFE, failed ? 0x02 : 0, 0, 0); return; }
        if (failed || lastDone < 0) { w.Done(0xFD, failed ? 0x02 : 0, 0, 0); return; }
        var all = w.ToArray();
        w.SetLength(lastDone);
        w.U8((byte)(all[lastDone] & ~1));
        w.Bytes(all.AsSpan((int)lastDone + 1));
    }

    void Simple(List<Tok> t)
    {
        string w0 = t[0].Lower;
        switch (w0)
        {
            case "select" when t.Count > 2 && t[1].Kind == T.Var && t[2].Sym("="): AssignSelect(t); return;
            case "select" or "insert" or "update" or "delete" or "with": Query(t, w0); return;
            case "declare": Declare(t); return;
            case "set": Set(t); return;
            case "begin": s.Begin(w, 0); SavepointGone = true; Done(0, 0, false); return;
            case "commit": s.Commit(w); SavepointGone = true; Done(0, 0, false); return;
            case "rollback": s.Rollback(w); SavepointGone = true; Done(0, 0, false); return;
            case "save": s.NonQuery("SAVEPOINT " + Tx.QuoteName(t[^1].Lower)); return;
            // PRINT sends no message here, whereas SQL Server returns its text to the client as an
            // informational message. USE does not change the database.
            case "print" or "use" or "go": return;
            case "return": throw new ReturnSignal();
            case "exec" or "execute": Exec(t); return;
            case "raiserror" or "throw": Raise(t); return;
            case "create" or "alter" or "drop": Ddl(t); return;
            case "truncate": s.NonQuery(NewTx().Sql(t) + " RESTART IDENTITY"); Done(0, 0, false); return;
            // WHILE and MERGE end here with this error, even though the parser splits statements
            // at them; SQL Server runs both.
            default: throw new TsqlError(102, $"Incorrect syntax near '{t[0].Text}' (not supported by the stand-in).");
        }
    }

    void Query(List<Tok> t, string kind)
    {
        var tx = NewTx();
        if (kind == "insert" && t.Count > 1 && !t[1].Is("into")) t = [t[0], new(T.Word, "INTO"), .. t.Skip(1)];
        if (kind == "delete" && t.Count > 1 && !t[1].Is("from")) t = [t[0], new(T.Word, "FROM"), .. t.Skip(1)];
        string sql = tx.Sql(t);
        int curCmd = kind switch { "insert" => 0xC3, "update" => 0xC5, "delete" => 0xC4, _ => 0xC1 };
        using var cmd = s.Command(sql, tx.Params);
        using var r = s.Reader(cmd);
        if (r.FieldCount == 0)
        {
            r.Close();
            s.LastRowCount = Math.Max(r.RecordsAffected, 0);
            Done(curCmd, r.RecordsAffected, r.RecordsAffected >= 0);
            return;
        }
        var rows = new List<object?[]>();
        while (r.Read())
        {
            var row = new object?[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        var cols = Columns(r, rows, tx);
        w.ColMetadata(cols);
        foreach (var row in rows) w.Row(cols, row);
        s.LastRowCount = rows.Count;
        Done(0xC1, rows.Count, true);
    }

    /// <summary>The SQL Server type and the client-side name of each result column.</summary>
    static List<Col> Columns(NpgsqlDataReader r, List<object?[]> rows, Tx tx)
    {
        var cols = new List<Col>();
        for (int i = 0; i < r.FieldCount; i++)
        {
            string pgName = r.GetName(i), type = r.GetDataTypeName(i);
            string name = tx.Aliases.GetValueOrDefault(pgName) ?? Catalog.Name(pgName) ?? tx.Idents.GetValueOrDefault(pgName) ?? (pgName == "?column?" ? "" : pgName);
            int paren = type.IndexOf('(');
            string baseType = paren < 0 ? type : type[..paren];
            var facets = paren < 0 ? [] : type[(paren + 1)..type.IndexOf(')')].Split(',').Select(x => int.Parse(x.Trim())).ToArray();
            if (baseType.StartsWith("timestamp")) baseType = "timestamp";
            if (baseType.StartsWith("time ")) baseType = "time";
            // A smallint result whose name has no remembered tinyint or smallint kind, such as a
            // cast or computed value, is reported as bit here, whereas SQL Server reports
            // smallint.
            cols.Add(baseType switch
            {
                "integer" or "oid" or "regclass" or "regtype" or "regproc" or "xid" => new Col(name, Kind.Int),
                "bigint" => new Col(name, Kind.BigInt),
                "smallint" => new Col(name, Catalog.Kind(pgName) switch { "tinyint" => Kind.TinyInt, "smallint" => Kind.SmallInt, _ => Kind.Bit }),
                "boolean" => new Col(name, Kind.Bit),
                "numeric" or "money" => Decimal(name, facets, rows, i),
                "double precision" => new Col(name, Kind.Float),
                "real" => new Col(name, Kind.Real),
                "uuid" => new Col(name, Kind.Guid),
                "bytea" => new Col(name, Kind.VarBinaryMax),
                "date" => new Col(name, Kind.Date),
                "time" => new Col(name, Kind.Time),
                "timestamp" => new Col(name, Kind.DateTime2),
                _ => facets.Length == 1 && facets[0] <= 4000 ? new Col(name, Kind.NVarChar, facets[0])
                    : rows.Any(x => x[i] != null && (x[i] as string ?? Convert.ToString(x[i], CultureInfo.InvariantCulture) ?? "").Length > 4000) ? new Col(name, Kind.NVarCharMax)
                    : new Col(name, Kind.NVarChar, 4000),
            });
        }
        return cols;
    }

    static Col Decimal(string name, int[] facets, List<object?[]> rows, int i)
    {
        if (facets.Length == 2 && facets[0] <= 38) return new Col(name, Kind.Decimal, 0, (byte)facets[0], (byte)facets[1]);
        // A decimal result without a declared precision of 38 or less gets precision 38 and the
        // largest scale among its rows, capped at 20; with no rows the scale is 0. SQL Server
        // derives both from the expression.
        int scale = rows.Select(x => x[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
        return new Col(name, Kind.Decimal, 0, 38, (byte)Math.Min(scale, 20));
    }

    /// <summary>Evaluates one expression (optionally cast to a PostgreSQL type) with the batch's variables.</summary>
    object? Eval(List<Tok> expr, string? pgType)
    {
        var tx = NewTx();
        var e = tx.Sql(expr);
        return s.Scalar(pgType == null ? $"SELECT {e}" : $"SELECT CAST(({e}) AS {pgType})", tx.Params);
    }

    bool Bool(List<Tok> cond)
    {
        var tx = NewTx();
        var v = s.Scalar($"SELECT CASE WHEN {tx.Sql(cond)} THEN 1 ELSE 0 END", tx.Params);
        return Convert.ToInt32(v) == 1;
    }

    static NpgsqlDbType DbType(string pgType) => pgType.Split('(')[0] switch
    {
        "integer" => NpgsqlDbType.Integer, "bigint" => NpgsqlDbType.Bigint, "smallint" => NpgsqlDbType.Smallint,
        "numeric" => NpgsqlDbType.Numeric, "double precision" => NpgsqlDbType.Double, "real" => NpgsqlDbType.Real,
        "timestamp" => NpgsqlDbType.Timestamp, "timestamptz" => NpgsqlDbType.TimestampTz, "date" => NpgsqlDbType.Date,
        "time" => NpgsqlDbType.Time, "uuid" => NpgsqlDbType.Uuid, "bytea" => NpgsqlDbType.Bytea, _ => NpgsqlDbType.Text,
    };

    void SetVar(string name, object? value)
    {
        var (p, type) = vars.TryGetValue(name, out var v) ? v : throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".");
        vars[name] = (p with { Value = value }, type);
    }

    void Declare(List<Tok> t)
    {
        foreach (var r in Tx.Split(t, 1, t.Count))
        {
            var d = Tx.Range(t, r);
            int ty = d.Count > 1 && d[1].Is("as") ? 2 : 1;
            if (d.Count <= ty || d[0].Kind != T.Var) throw new TsqlError(102, "Incorrect syntax in DECLARE.");
            if (d[ty].Is("table")) throw new TsqlError(102, "Table variables are not supported by the stand-in.");
            int eq = d.FindIndex(x => x.Sym("="));
            string pgType = Tx.MapType(d, ty, eq < 0 ? d.Count : eq);
            vars[d[0].Text] = (new Param(d[0].Text, null, DbType(pgType)), pgType);
            if (eq > 0) SetVar(d[0].Text, Eval(d.GetRange(eq + 1, d.Count - eq - 1), pgType));
        }
    }

    void Set(List<Tok> t)
    {
        if (t.Count > 2 && t[1].Kind == T.Var)
        {
            if (!t[2].Sym("=")) throw new TsqlError(102, "Only SET @variable = expression is supported by the stand-in.");
            var type = vars.TryGetValue(t[1].Text, out var v) ? v.Type : null;
            SetVar(t[1].Text, Eval(t.GetRange(3, t.Count - 3), type));
            return;
        }
        string option = t.Count > 1 ? t[1].Lower : "";
        // IDENTITY_INSERT ON does nothing here: identity columns are GENERATED BY DEFAULT and take
        // explicit values at any time, whereas SQL Server rejects explicit values until the option
        // is ON.
        if (option == "nocount") s.NoCount = t[^1].Is("on");
        else if (option == "identity_insert" && t[^1].Is("off"))
            s.Scalar($"SELECT sys.resync_identity({Tx.Quote(NewTx().Sql(t.GetRange(2, t.Count - 3)))}::regclass)");
        // Other SET options (ANSI_NULLS, XACT_ABORT, TRANSACTION ISOLATION LEVEL, ...) have no effect here.
    }

    /// <summary>SELECT @a = expr, @b = expr FROM ...: the last row's values go into the variables.</summary>
    void AssignSelect(List<Tok> t)
    {
        int end = 1, d = 0;
        for (; end < t.Count; end++)
        {
            if (t[end].Sym("(")) d++;
            else if (t[end].Sym(")")) d--;
            else if (d == 0 && t[end].IsAny("from", "where", "group", "order", "union")) break;
        }
        var targets = new List<string>();
        var sel = new List<Tok> { t[0] };
        foreach (var r in Tx.Split(t, 1, end))
        {
            var item = Tx.Range(t, r);
            if (item.Count < 3 || item[0].Kind != T.Var || !item[1].Sym("=")) throw new TsqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
            var type = vars.TryGetValue(item[0].Text, out var v) ? v.Type : throw new TsqlError(137, $"Must declare the scalar variable \"{item[0].Text}\".");
            targets.Add(item[0].Text);
            if (sel.Count > 1) sel.Add(new(T.Sym, ","));
            sel.Add(Tok.R("CAST(("));
            sel.AddRange(item.Skip(2));
            sel.Add(Tok.R($") AS {type})"));
        }
        sel.AddRange(t.Skip(end));
        var tx = NewTx();
        using var cmd = s.Command(tx.Sql(sel), tx.Params);
        using var r2 = s.Reader(cmd);
        object?[]? last = null;
        while (r2.Read()) { last = new object?[r2.FieldCount]; for (int i = 0; i < last.Length; i++) last[i] = r2.IsDBNull(i) ? null : r2.GetValue(i); }
        if (last != null) for (int i = 0; i < targets.Count; i++) SetVar(targets[i], last[i]);
    }

    /// <summary>EXEC ('sql' + ...), EXEC sp_executesql N'...', EXEC sp_rename.</summary>
    void Exec(List<Tok> t)
    {
        if (t.Count > 1 && t[1].Sym("("))
        {
            Batch(Eval(t.GetRange(2, Tx.Close(t, 1) - 2), "text") as string ?? "");
            return;
        }
        int j = 1;
        while (j + 2 < t.Count && t[j + 1].Sym(".")) j += 2;
        string proc = t[j].Lower;
        var values = Tx.Split(t, j + 1, t.Count).Select(r =>
        {
            var a = Tx.Range(t, r);
            if (a.Count > 2 && a[0].Kind == T.Var && a[1].Sym("=")) a = a.GetRange(2, a.Count - 2);
            return a.Count == 1 && a[0].Kind == T.Str ? a[0].Text : Convert.ToString(Eval(a, null), CultureInfo.InvariantCulture);
        }).ToList();
        switch (proc)
        {
            // Only the statement text of sp_executesql runs. Its parameter list and values are
            // ignored, so names in the text resolve against this request's RPC arguments and
            // declared variables, whereas SQL Server binds the values passed.
            case "sp_executesql" when values.Count > 0: Batch(values[0] ?? ""); break;
            case "sp_rename" when values.Count >= 2: Rename(values[0] ?? "", values[1] ?? "", values.ElementAtOrDefault(2) ?? "object"); break;
            default: throw new TsqlError(2812, $"Could not find stored procedure '{t[j].Text}'.");
        }
    }

    void Rename(string obj, string newName, string type)
    {
        var parts = Lexer.Lex(obj).Where(x => x.Ident).ToList();
        string Q(Tok x) => Tx.QuoteName(x.Lower);
        string schema = parts.Count > 2 ? Q(parts[0]) + "." : "";
        switch (type.ToLowerInvariant())
        {
            case "column":
                s.NonQuery($"ALTER TABLE {schema}{Q(parts[^2])} RENAME COLUMN {Q(parts[^1])} TO {Tx.QuoteName(newName.ToLowerInvariant())}");
                Catalog.Learn(s, [(Tx.Short(newName.ToLowerInvariant()), newName, Catalog.Kind(Tx.Short(parts[^1].Lower)))], true);
                break;
            case "index":
                s.NonQuery($"ALTER INDEX {schema}{Tx.IndexName(parts[^2].Text, parts[^1].Text)} RENAME TO {Tx.IndexName(parts[^2].Text, newName)}");
                break;
            default:
                string old = string.Join(".", parts.Select(Q));
                s.Scalar($"SELECT sys.rename_object({Tx.Quote(old)}, {Tx.Quote(Tx.Short(newName.ToLowerInvariant()))})");
                Catalog.Learn(s, [(Tx.Short(newName.ToLowerInvariant()), newName, null)], true);
                break;
        }
    }

    void Raise(List<Tok> t)
    {
        var args = t.Count > 1 && t[1].Sym("(") ? Tx.Split(t, 2, Tx.Close(t, 1)) : Tx.Split(t, 1, t.Count);
        var a = args.Select(r => Tx.Range(t, r)).ToList();
        // RAISERROR keeps only its message, with no substitution, and ignores severity, state and
        // the substitution arguments, so even severities that SQL Server treats as informational
        // raise an error here. THROW ignores state, and a bare THROW raises 50000 with an empty
        // message instead of rethrowing.
        string msg = a.Count > 0 ? Convert.ToString(Eval(a[t[0].Is("throw") ? Math.Min(1, a.Count - 1) : 0], null), CultureInfo.InvariantCulture) ?? "" : "";
        int number = t[0].Is("throw") && a.Count > 0 ? Convert.ToInt32(Eval(a[0], null)) : 50000;
        throw new TsqlError(number, msg);
    }

    void Ddl(List<Tok> t)
    {
        string w0 = t[0].Lower, w1 = t.Count > 1 ? t[1].Lower : "";
        var tx = NewTx();
        var names = new List<(string L, string Name, string? Kind)>();
        List<string> sqls;
        bool view = false;
        if (w1 == "or" || (w1 == "view" && w0 != "drop"))
        {
            sqls = tx.CreateView(t, out var v);
            view = true;
            names.Add((Tx.Short(v.Lower), v.Text, null));
        }
        else switch ((w0, w1))
        {
            case ("create", "table"): sqls = [tx.CreateTable(t, names)]; break;
            case ("alter", "table"): sqls = tx.AlterTable(t, names); break;
            case ("create", "index" or "unique" or "clustered" or "nonclustered"): sqls = [tx.CreateIndex(t)]; break;
            case ("drop", "index"): sqls = [tx.DropIndex(t)]; break;
            // CREATE and ALTER DATABASE change nothing here. DROP DATABASE empties the dbo schema
            // and the remembered names instead of removing a database.
            case ("create" or "alter", "database"): sqls = []; break;
            case ("drop", "database"):
                sqls = ["DROP SCHEMA IF EXISTS dbo CASCADE", "CREATE SCHEMA dbo", "DELETE FROM sys.names"];
                Catalog.Forget();
                break;
            case (_, "procedure" or "proc" or "function" or "trigger" or "type" or "sequence" or "user" or "login" or "role"):
                throw new TsqlError(102, $"{t[0].Text} {t[1].Text} is not supported by the stand-in.");
            default: sqls = [tx.Sql(t)]; break;
        }
        foreach (var sql in sqls) s.NonQuery(sql, tx.Params);
        Catalog.Learn(s, names, !view);
        if (view) Catalog.Learn(s, tx.Aliases.Select(a => (a.Key, a.Value, (string?)null)).ToList(), false);
        Done(0, 0, false);
    }
}
