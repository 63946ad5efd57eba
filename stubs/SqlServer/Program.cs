// Stand-in for Microsoft SQL Server, which can't be had here: it speaks the part of SQL Server's
// wire protocol (TDS) that Mono's SqlClient and EF6's SQL Server provider use, and runs each
// statement, translated from T-SQL, on PostgreSQL through Npgsql. Program.cs is its entry point.
// Reads settings.json (overridden by SQLSTANDIN_PORT / SQLSTANDIN_PG), prepares the PostgreSQL
// database (catalog.sql), listens on 127.0.0.1 and runs one Session per TDS client connection.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Channels;
using Npgsql;
using NpgsqlTypes;

namespace SqlStandIn;

static class Program
{
    public static bool Log = Environment.GetEnvironmentVariable("SQLSTANDIN_LOG") is "1" or "true";

    static async Task<int> Main()
    {
        var file = new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }
            .Select(d => Path.Combine(d, "settings.json")).FirstOrDefault(File.Exists);
        JsonElement? json = file == null ? null : JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).RootElement;
        string? Setting(string env, string key) => Environment.GetEnvironmentVariable(env) is { Length: > 0 } v ? v
            : json is { } j && j.TryGetProperty(key, out var p) ? p.ToString() : null;
        int port = int.Parse(Setting("SQLSTANDIN_PORT", "Port") ?? "14330");
        var csb = new NpgsqlConnectionStringBuilder(Setting("SQLSTANDIN_PG", "PostgreSql") ?? "Host=127.0.0.1;Username=oblevo;Password=oblevo;Database=oblevo")
        {
            SearchPath = "dbo,sys,public",
            Enlist = false,
            IncludeErrorDetail = true,
        };
        if (TimeZoneInfo.Local.Id.Contains('/') || TimeZoneInfo.Local.Id == "UTC") csb.Timezone = TimeZoneInfo.Local.Id;
        for (int attempt = 1; ; attempt++) // PostgreSQL may still be starting
        {
            try { await Catalog.Prepare(csb.ConnectionString); break; }
            catch (Exception e) when (attempt < 30 && e is NpgsqlException { IsTransient: true } or System.Net.Sockets.SocketException) { await Task.Delay(1000); }
            catch (Exception e) { Console.Error.WriteLine($"sqlstandin: cannot prepare PostgreSQL: {e.Message}"); return 1; }
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"sqlstandin: listening on 127.0.0.1:{port}, PostgreSQL {csb.Host}:{csb.Port}/{csb.Database}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            client.NoDelay = true;
            _ = Task.Run(() => new Session(client, csb.ConnectionString).Run());
        }
    }
}

/// <summary>One client connection: TDS messages in, token streams out, one PostgreSQL connection.</summary>
sealed class Session(TcpClient client, string pgConnectionString)
{
    static int lastSpid = 50;
    readonly NetworkStream net = client.GetStream();
    NpgsqlConnection? pg;
    int packetSize = 4096;
    volatile NpgsqlCommand? current;
    volatile bool attention;
    public readonly int Spid = Interlocked.Increment(ref lastSpid);
    public long LastRowCount;
    public bool NoCount;
    public int TranCount;
    long tranId;

    public async Task Run()
    {
        var inbox = Channel.CreateUnbounded<(byte Type, byte Status, byte[] Data)>();
        // Reads ahead so an ATTENTION can cancel the statement that is running.
        var reader = Task.Run(async () =>
        {
            try
            {
                while (await ReadMessage() is { } m)
                {
                    if (m.Type == 6)
                    {
                        if (Program.Log) Console.Error.WriteLine($"[{Spid}] ATTENTION");
                        attention = true;
                        try { current?.Cancel(); } catch { }
                    }
                    await inbox.Writer.WriteAsync(m);
                }
            }
            catch (Exception) { }
            try { current?.Cancel(); } catch { } // client gone: stop its statement
            inbox.Writer.Complete();
        });
        try
        {
            await foreach (var m in inbox.Reader.ReadAllAsync())
            {
                if (m.Type == 6)
                {
                    attention = false;
                    var w = new TdsWriter();
                    w.Done(0xFD, 0x20, 0, 0);
                    await Send(w.ToArray());
                    continue;
                }
                if ((m.Status & 0x18) != 0) Reset();
                var reply = Handle(m.Type, m.Data);
                current = null;
                if (!attention) await Send(reply);
            }
        }
        catch (Exception e) { if (Program.Log) Console.Error.WriteLine($"sqlstandin: session {Spid}: {e}"); }
        finally
        {
            try { client.Close(); } catch { }
            pg?.Dispose();
            await reader;
        }
    }

    async Task<(byte Type, byte Status, byte[] Data)?> ReadMessage()
    {
        var header = new byte[8];
        var body = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            try { await net.ReadExactlyAsync(header); }
            catch (EndOfStreamException) { return null; }
            int len = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            if (first) { type = header[0]; status = header[1]; }
            var data = new byte[len - 8];
            await net.ReadExactlyAsync(data);
            body.Write(data);
            if ((header[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    async Task Send(byte[] tokens)
    {
        int max = packetSize - 8, off = 0;
        byte id = 1;
        var packets = new MemoryStream();
        do
        {
            int n = Math.Min(max, tokens.Length - off);
            var h = new byte[8];
            h[0] = 4;
            h[1] = (byte)(off + n >= tokens.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(h.AsSpan(2), (ushort)(n + 8));
            BinaryPrimitives.WriteUInt16BigEndian(h.AsSpan(4), (ushort)Spid);
            h[6] = id++;
            packets.Write(h);
            packets.Write(tokens, off, n);
            off += n;
        } while (off < tokens.Length);
        await net.WriteAsync(packets.ToArray());
    }

    byte[] Handle(byte type, byte[] data)
    {
        try
        {
            switch (type)
            {
                case 0x12: return PreLogin();
                case 0x10: return Login(data);
                case 0x01:
                {
                    var r = new TdsReader(data);
                    r.SkipAllHeaders();
                    return Request(r.Rest(), null, false);
                }
                case 0x03: return Rpc(data);
                case 0x0E: return TransactionManager(data);
                default: throw new TsqlError(4002, $"The stand-in does not handle TDS message type {type}.");
            }
        }
        catch (Exception e)
        {
            var w = new TdsWriter();
            WriteError(w, e);
            w.Done(0xFD, 0x02, 0, 0);
            return w.ToArray();
        }
    }

    static byte[] PreLogin()
    {
        // Options: VERSION, ENCRYPTION (ENCRYPT_NOT_SUP: no TLS), INSTOPT, THREADID, MARS; then 0xFF.
        var w = new TdsWriter();
        (byte Token, byte[] Data)[] opts = [(0, [13, 0, 0x0F, 0xA1, 0, 0]), (1, [2]), (2, [0]), (3, []), (4, [0])];
        int off = opts.Length * 5 + 1;
        foreach (var (tok, d) in opts)
        {
            w.U8(tok); w.U8((byte)(off >> 8)); w.U8((byte)off); w.U8(0); w.U8((byte)d.Length);
            off += d.Length;
        }
        w.U8(0xFF);
        foreach (var (_, d) in opts) w.Bytes(d);
        return w.ToArray();
    }

    byte[] Login(byte[] data)
    {
        var r = new TdsReader(data);
        int size = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
        packetSize = size is >= 512 and <= 32767 ? size : 4096;
        string db = r.LoginField(68);
        var w = new TdsWriter();
        try
        {
            // Any login name and password are accepted. The only check is that the PostgreSQL
            // connection opens, whereas SQL Server authenticates the login.
            pg = new NpgsqlConnection(pgConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            w.Error(4060, $"Cannot open database \"{db}\" requested by the login: {e.Message}", 14);
            w.Done(0xFD, 0x02, 0, 0);
            return w.ToArray();
        }
        // Any database name is echoed back as current, and all of them share the one PostgreSQL
        // database. SQL Server fails the login with error 4060 for a database that does not exist.
        w.EnvChange(1, db.Length > 0 ? db : "master", "master");
        w.EnvChangeBytes(7, TdsWriter.Collation, []);
        w.EnvChange(2, "us_english", "");
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        return w.ToArray();
    }

    byte[] Rpc(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        int nameLen = r.U16();
        // Of the well-known procedure ids, only 10 (sp_executesql) is recognised. SQL Server also
        // runs other ids, such as sp_prepare and sp_execute, and any named stored procedure, all
        // of which end in error 2812 here.
        string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "proc id") : r.Ucs2(nameLen);
        r.U16(); // option flags
        var ps = new List<Param>();
        while (r.More)
        {
            // A batch separator after the first parameter ends the request with error 8009,
            // whereas SQL Server runs each batched RPC in turn.
            if (ps.Count > 0 && r.U8() is 0x80 or 0xFF or 0xFE) throw new TsqlError(8009, "Batched RPC requests are not supported by the stand-in.");
            if (ps.Count > 0) r.Pos--;
            ps.Add(r.Param());
        }
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
            throw new TsqlError(2812, $"Could not find stored procedure '{proc}'.");
        if (ps.Count == 0 || ps[0].Value is not string sql) throw new TsqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
        var args = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
        // The first two parameters are the statement and its declaration string. The declaration
        // is not passed on, so parameters are not checked against it as SQL Server checks them;
        // each goes by its own name and type.
        foreach (var p in ps.Skip(2)) args[p.Name] = p;
        return Request(sql, args, true);
    }

    /// <summary>Runs a SQL batch or an sp_executesql statement. Inside a transaction a savepoint
    /// lets a failed request be undone while the transaction goes on, as in SQL Server.</summary>
    byte[] Request(string sql, Dictionary<string, Param>? args, bool rpc)
    {
        if (pg == null) throw new TsqlError(18456, "Login required.");
        var w = new TdsWriter();
        var run = new Runner(this, w, args, rpc);
        // On failure, the whole request is rolled back to this savepoint, including statements
        // that ran before the failing one. SQL Server by default undoes only the failing statement
        // and keeps the transaction's earlier work.
        bool savepoint = TranCount > 0;
        if (savepoint) NonQuery("SAVEPOINT tds_request");
        bool failed = false;
        if (Program.Log) Console.Error.WriteLine($"[{Spid}] T-SQL: {sql}" + (args is { Count: > 0 } ? "  -- " + string.Join(", ", args.Values.Select(p => $"{p.Name}={p.Value}")) : ""));
        try { run.Batch(sql); }
        catch (ReturnSignal) { }
        catch (Exception e)
        {
            failed = true;
            if (savepoint && !run.SavepointGone)
            {
                try { NonQuery("ROLLBACK TO SAVEPOINT tds_request"); } catch { savepoint = false; }
            }
            WriteError(w, e);
        }
        if (savepoint && !run.SavepointGone) try { NonQuery("RELEASE SAVEPOINT tds_request"); } catch { }
        run.Finish(failed);
        return w.ToArray();
    }

    byte[] TransactionManager(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        var w = new TdsWriter();
        int request = r.U16();
        switch (request)
        {
            case 5: Begin(w, r.U8()); break;
            case 7 or 8:
            {
                bool commit = request == 7;
                string name = r.BVarChar();
                if (!commit && name.Length > 0 && TranCount > 0) { NonQuery($"ROLLBACK TO SAVEPOINT {Tx.QuoteName(name.ToLowerInvariant())}"); break; }
                if (commit) Commit(w, true); else Rollback(w);
                if (r.More && (r.U8() & 1) != 0) Begin(w, r.More ? r.U8() : (byte)0);
                break;
            }
            case 9: NonQuery($"SAVEPOINT {Tx.QuoteName(r.BVarChar().ToLowerInvariant())}"); break;
            default: throw new TsqlError(8525, "Distributed transactions are not supported by the stand-in.");
        }
        w.Done(0xFD, 0, 0, 0);
        return w.ToArray();
    }

    public void Begin(TdsWriter w, byte isolation)
    {
        if (TranCount++ > 0) return;
        NonQuery("BEGIN ISOLATION LEVEL " + (isolation switch { 3 or 5 => "REPEATABLE READ", 4 => "SERIALIZABLE", _ => "READ COMMITTED" }));
        w.EnvChangeBytes(8, BitConverter.GetBytes(++tranId), []);
    }

    public void Commit(TdsWriter w, bool all = false)
    {
        if (TranCount == 0) throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (!all && --TranCount > 0) return;
        TranCount = 0;
        NonQuery("COMMIT");
        w.EnvChangeBytes(9, [], BitConverter.GetBytes(tranId));
    }

    public void Rollback(TdsWriter w)
    {
        if (TranCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranCount = 0;
        NonQuery("ROLLBACK");
        w.EnvChangeBytes(10, [], BitConverter.GetBytes(tranId));
    }

    /// <summary>A pooled client connection being reused: undo what the last user left.</summary>
    void Reset()
    {
        // Both reset flags roll back an open transaction, and only NOCOUNT is restored. SQL Server
        // keeps the transaction for the skip-transaction flag (0x10) and resets much more session
        // state, such as temporary tables and SET options.
        if (TranCount > 0) { TranCount = 0; try { NonQuery("ROLLBACK"); } catch { } }
        NoCount = false;
    }

    public NpgsqlCommand Command(string sql, IEnumerable<Param>? ps = null)
    {
        if (Program.Log) Console.Error.WriteLine($"[{Spid}]   pg: {sql}");
        var cmd = new NpgsqlCommand(sql, pg);
        foreach (var p in ps ?? [])
        {
            var v = p.Value switch { DateTime d when p.Type == NpgsqlDbType.Timestamp => DateTime.SpecifyKind(d, DateTimeKind.Unspecified), _ => p.Value };
            cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = p.Type, Value = v ?? DBNull.Value });
        }
        return cmd;
    }

    /// <summary>Runs a reader, letting an ATTENTION from the client cancel it.</summary>
    /// <summary>Runs a reader; an ATTENTION from the client cancels it until the request ends.</summary>
    public NpgsqlDataReader Reader(NpgsqlCommand cmd)
    {
        current = cmd;
        if (attention) throw new TsqlError(3617, "The query was cancelled.");
        return cmd.ExecuteReader();
    }

    public int NonQuery(string sql, IEnumerable<Param>? ps = null)
    {
        using var cmd = Command(sql, ps);
        current = cmd;
        return cmd.ExecuteNonQuery();
    }

    public object? Scalar(string sql, IEnumerable<Param>? ps = null)
    {
        using var cmd = Command(sql, ps);
        var v = cmd.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    static readonly Dictionary<string, int> ErrorNumbers = new()
    {
        ["23505"] = 2627, ["23503"] = 547, ["23502"] = 515, ["23514"] = 547, ["22001"] = 8152, ["42P01"] = 208, ["42703"] = 207,
        ["42P07"] = 2714, ["42710"] = 2714, ["42883"] = 195, ["22012"] = 8134, ["22P02"] = 245, ["22007"] = 241, ["22008"] = 242,
        ["22003"] = 8115, ["40001"] = 1205, ["40P01"] = 1205, ["57014"] = 3617, ["42601"] = 102, ["25P02"] = 3930, ["42804"] = 206,
    };

    public static void WriteError(TdsWriter w, Exception e)
    {
        var (number, message) = e switch
        {
            PostgresException p => (ErrorNumbers.GetValueOrDefault(p.SqlState, 50000), p.MessageText + (p.Detail is { } d ? " " + d : "")),
            TsqlError t => (t.Number, t.Message),
            OperationCanceledException => (3617, "The query was cancelled."),
            _ => (50000, e.Message),
        };
        if (Program.Log || e is not (PostgresException or TsqlError or OperationCanceledException)) Console.Error.WriteLine($"sqlstandin: error {number}: {(e is PostgresException or TsqlError ? message : e.ToString())}");
        w.Error(number, message);
    }
}

sealed class ReturnSignal : Exception;
