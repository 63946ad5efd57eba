// Tds.cs: the TDS 7.4 wire format (public MS-TDS spec) as far as the stand-in needs it: reading
// request payloads (LOGIN7 fields, RPC parameters with their TYPE_INFO) and writing the response
// tokens (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE*, ERROR, RETURNSTATUS).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlStandIn;

/// <summary>A parameter of an RPC request: its value and the PostgreSQL type it is sent as.</summary>
sealed record Param(string Name, object? Value, NpgsqlDbType Type);

/// <summary>Reads little-endian values from one request payload.</summary>
sealed class TdsReader(byte[] buf, int pos = 0)
{
    public int Pos = pos;
    public bool More => Pos < buf.Length;
    public byte U8() => buf[Pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(Pos)); Pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(buf.AsSpan(Pos)); Pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(buf.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var b = buf.AsSpan(Pos, n).ToArray(); Pos += n; return b; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(buf, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(U8());
    public string Rest() => Encoding.Unicode.GetString(buf, Pos, buf.Length - Pos);
    ulong UIntN(int n) { ulong v = 0; for (int i = 0; i < n; i++) v |= (ulong)U8() << (8 * i); return v; }

    /// <summary>Skips ALL_HEADERS (always sent by TDS 7.2+ clients before a batch, RPC or TM request).</summary>
    public void SkipAllHeaders()
    {
        if (buf.Length - Pos < 4) return;
        var total = BinaryPrimitives.ReadUInt32LittleEndian(buf.AsSpan(Pos));
        if (total >= 4 && total <= buf.Length - Pos) Pos += (int)total;
    }

    /// <summary>A LOGIN7 string field: its offset and length (in characters) sit at <paramref name="at"/>.</summary>
    public string LoginField(int at)
    {
        int off = BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(at)), len = BinaryPrimitives.ReadUInt16LittleEndian(buf.AsSpan(at + 2));
        return Encoding.Unicode.GetString(buf, off, len * 2);
    }

    /// <summary>Reads one RPC parameter: name, status flags, TYPE_INFO and value.</summary>
    public Param Param()
    {
        var name = BVarChar();
        U8(); // status flags (by-ref output, default value): outputs are not sent back
        var (v, t) = TypedValue();
        return new Param(name, v, t);
    }

    byte[]? ShortLenBytes() { int n = U16(); return n == 0xFFFF ? null : Bytes(n); }

    byte[]? Plp()
    {
        ulong total = U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = U32()) != 0;) ms.Write(Bytes((int)n));
        return ms.ToArray();
    }

    static readonly DateTime Epoch1900 = new(1900, 1, 1), Epoch1 = new(1, 1, 1);
    static long Pow10(int n) { long p = 1; while (n-- > 0) p *= 10; return p; }

    /// <summary>Reads a TYPE_INFO and the value after it, as a .NET value plus its PostgreSQL type.</summary>
    public (object? Value, NpgsqlDbType Type) TypedValue()
    {
        byte t = U8();
        switch (t)
        {
            case 0x26: // INTN
            {
                int max = U8(), len = U8();
                var ty = max switch { 1 or 2 => NpgsqlDbType.Smallint, 4 => NpgsqlDbType.Integer, _ => NpgsqlDbType.Bigint };
                return (len switch { 0 => null, 1 => (short)U8(), 2 => (short)U16(), 4 => (int)U32(), _ => (object)(long)U64() }, ty);
            }
            case 0x68: { U8(); int len = U8(); return (len == 0 ? null : (short)(U8() != 0 ? 1 : 0), NpgsqlDbType.Smallint); } // BITN
            case 0x6D: // FLTN
            {
                int max = U8(), len = U8();
                if (len == 0) return (null, max == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double);
                return len == 4 ? (BitConverter.Int32BitsToSingle((int)U32()), NpgsqlDbType.Real) : (BitConverter.Int64BitsToDouble((long)U64()), NpgsqlDbType.Double);
            }
            case 0x6E: // MONEYN
            {
                U8(); int len = U8();
                if (len == 0) return (null, NpgsqlDbType.Numeric);
                if (len == 4) return ((int)U32() / 10000m, NpgsqlDbType.Numeric);
                long hi = (int)U32(); long lo = U32();
                return (((hi << 32) | lo) / 10000m, NpgsqlDbType.Numeric);
            }
            case 0x6A or 0x6C: // DECIMALN, NUMERICN
            {
                U8(); U8(); byte scale = U8(); int len = U8();
                if (len == 0) return (null, NpgsqlDbType.Numeric);
                bool positive = U8() == 1;
                var m = new byte[16]; Bytes(len - 1).CopyTo(m, 0);
                // SQL Server accepts decimal and numeric values up to precision 38, which need a
                // mantissa of up to 128 bits. Here any mantissa wider than 96 bits, or any scale
                // above 28, fails with error 8115.
                if (m[12] != 0 || m[13] != 0 || m[14] != 0 || m[15] != 0 || scale > 28) throw new TsqlError(8115, "Decimal parameter out of range.");
                return (new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale), NpgsqlDbType.Numeric);
            }
            case 0x24: { U8(); int len = U8(); return (len == 0 ? null : new Guid(Bytes(16)), NpgsqlDbType.Uuid); }
            case 0x6F: // DATETIMN
            {
                U8(); int len = U8();
                if (len == 0) return (null, NpgsqlDbType.Timestamp);
                if (len == 4) { int days = U16(), mins = U16(); return (Epoch1900.AddDays(days).AddMinutes(mins), NpgsqlDbType.Timestamp); }
                int d8 = (int)U32(); long ticks = U32();
                return (Epoch1900.AddDays(d8).AddTicks(ticks * 10_000_000L / 300), NpgsqlDbType.Timestamp);
            }
            case 0x28: { int len = U8(); return (len == 0 ? null : DateOnly.FromDateTime(Epoch1.AddDays(UIntN(3))), NpgsqlDbType.Date); }
            case 0x29: { int sc = U8(), len = U8(); return (len == 0 ? null : TimeSpan.FromTicks((long)UIntN(len) * Pow10(7 - sc)), NpgsqlDbType.Time); }
            case 0x2A or 0x2B: // DATETIME2N, DATETIMEOFFSETN
            {
                int sc = U8(), len = U8();
                var ty = t == 0x2A ? NpgsqlDbType.Timestamp : NpgsqlDbType.TimestampTz;
                if (len == 0) return (null, ty);
                long time = (long)UIntN(len - (t == 0x2A ? 3 : 5)) * Pow10(7 - sc);
                var dt = Epoch1.AddDays(UIntN(3)).AddTicks(time);
                if (t == 0x2A) return (dt, ty);
                U16(); // offset in minutes: the value above is already UTC
                return (DateTime.SpecifyKind(dt, DateTimeKind.Utc), ty);
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
            {
                int max = U16(); Bytes(5);
                var b = max == 0xFFFF ? Plp() : ShortLenBytes();
                var enc = t is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1;
                return (b == null ? null : enc.GetString(b), NpgsqlDbType.Text);
            }
            case 0xA5 or 0xAD: { int max = U16(); return (max == 0xFFFF ? Plp() : ShortLenBytes(), NpgsqlDbType.Bytea); }
            case 0x63 or 0x23 or 0x22: // NTEXT, TEXT, IMAGE
            {
                U32(); if (t != 0x22) Bytes(5);
                // In an RPC parameter the value is a LONGLEN and the data, with no text pointer.
                uint len = U32();
                if (len == uint.MaxValue) return (null, t == 0x22 ? NpgsqlDbType.Bytea : NpgsqlDbType.Text);
                var b = Bytes((int)len);
                return t == 0x22 ? (b, NpgsqlDbType.Bytea) : ((t == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(b), NpgsqlDbType.Text);
            }
            case 0x1F: return (null, NpgsqlDbType.Text);
            case 0x30: return ((short)U8(), NpgsqlDbType.Smallint);
            case 0x32: return ((short)(U8() != 0 ? 1 : 0), NpgsqlDbType.Smallint);
            case 0x34: return ((short)U16(), NpgsqlDbType.Smallint);
            case 0x38: return ((int)U32(), NpgsqlDbType.Integer);
            case 0x7F: return ((long)U64(), NpgsqlDbType.Bigint);
            case 0x3B: return (BitConverter.Int32BitsToSingle((int)U32()), NpgsqlDbType.Real);
            case 0x3E: return (BitConverter.Int64BitsToDouble((long)U64()), NpgsqlDbType.Double);
            case 0x3D: { int d = (int)U32(); long ti = U32(); return (Epoch1900.AddDays(d).AddTicks(ti * 10_000_000L / 300), NpgsqlDbType.Timestamp); }
            default: throw new TsqlError(8016, $"The stand-in does not read TDS data type 0x{t:X2}.");
        }
    }
}

/// <summary>The SQL Server type a result column is reported as.</summary>
enum Kind { Bit, TinyInt, SmallInt, Int, BigInt, Real, Float, Decimal, NVarChar, NVarCharMax, VarBinaryMax, Guid, DateTime2, Date, Time }

/// <summary>One column of a result set as sent in COLMETADATA.</summary>
sealed record Col(string Name, Kind Kind, int Size = 0, byte Prec = 0, byte Scale = 0);

/// <summary>Builds a response token stream in memory.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    public const string ServerName = "SQLSTANDIN";
    public long Length => ms.Length;
    public byte[] ToArray() => ms.ToArray();
    public void SetLength(long n) => ms.SetLength(n);

    public void U8(byte v) => ms.WriteByte(v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); ms.Write(b); }
    public void U32(long v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, (uint)v); ms.Write(b); }
    public void U64(ulong v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(b, v); ms.Write(b); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);
    public void Ucs2(string s) => ms.Write(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { U8((byte)s.Length); Ucs2(s); }
    public void USVarChar(string s) { U16(s.Length); Ucs2(s); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        U8(0xE3); U16(3 + 2 * (newValue.Length + oldValue.Length)); U8(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
    {
        U8(0xE3); U16(3 + newValue.Length + oldValue.Length); U8(type);
        U8((byte)newValue.Length); Bytes(newValue); U8((byte)oldValue.Length); Bytes(oldValue);
    }

    /// <summary>LOGINACK for TDS 7.4, reporting SQL Server 13.0 (2016) so EF emits OFFSET/FETCH.</summary>
    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        U8(0xAD); U16(1 + 4 + 1 + 2 * prog.Length + 4); U8(1);
        Bytes([0x74, 0x00, 0x00, 0x04]); BVarChar(prog); Bytes([13, 0, 0x0F, 0xA1]); // 13.0.4001
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public void Done(byte token, int status, int curCmd, long rows) { U8(token); U16(status); U16(curCmd); U64((ulong)rows); }

    public void Error(int number, string message, byte severity = 16)
    {
        if (message.Length > 4000) message = message[..4000];
        U8(0xAA); U16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * ServerName.Length + 1 + 4);
        U32(number); U8(1); U8(severity); USVarChar(message); BVarChar(ServerName); BVarChar(""); U32(1);
    }

    public void ReturnStatus(int v) { U8(0x79); U32(v); }

    public void ColMetadata(IReadOnlyList<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            U32(0); U16(0x0001); // user type, flags: nullable
            switch (c.Kind)
            {
                case Kind.Bit: U8(0x68); U8(1); break;
                case Kind.TinyInt: U8(0x26); U8(1); break;
                case Kind.SmallInt: U8(0x26); U8(2); break;
                case Kind.Int: U8(0x26); U8(4); break;
                case Kind.BigInt: U8(0x26); U8(8); break;
                case Kind.Real: U8(0x6D); U8(4); break;
                case Kind.Float: U8(0x6D); U8(8); break;
                case Kind.Decimal: U8(0x6A); U8(DecLen(c.Prec)); U8(c.Prec); U8(c.Scale); break;
                case Kind.NVarChar: U8(0xE7); U16(c.Size * 2); Bytes(Collation); break;
                case Kind.NVarCharMax: U8(0xE7); U16(0xFFFF); Bytes(Collation); break;
                case Kind.VarBinaryMax: U8(0xA5); U16(0xFFFF); break;
                case Kind.Guid: U8(0x24); U8(16); break;
                case Kind.DateTime2: U8(0x2A); U8(7); break;
                case Kind.Date: U8(0x28); break;
                case Kind.Time: U8(0x29); U8(7); break;
            }
            BVarChar(c.Name.Length > 128 ? c.Name[..128] : c.Name);
        }
    }

    static byte DecLen(int prec) => prec <= 9 ? (byte)5 : prec <= 19 ? (byte)9 : prec <= 28 ? (byte)13 : (byte)17;

    void Plp(byte[]? b)
    {
        if (b == null) { U64(ulong.MaxValue); return; }
        U64((ulong)b.Length);
        if (b.Length > 0) { U32(b.Length); Bytes(b); }
        U32(0);
    }

    public void Row(IReadOnlyList<Col> cols, object?[] row)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Value(cols[i], row[i]);
    }

    void Value(Col c, object? v)
    {
        var inv = CultureInfo.InvariantCulture;
        if (v == null)
        {
            switch (c.Kind)
            {
                case Kind.NVarChar: U16(0xFFFF); break;
                case Kind.NVarCharMax or Kind.VarBinaryMax: U64(ulong.MaxValue); break;
                default: U8(0); break;
            }
            return;
        }
        switch (c.Kind)
        {
            case Kind.Bit: U8(1); U8(v is bool b ? (byte)(b ? 1 : 0) : (byte)(Convert.ToInt64(v, inv) != 0 ? 1 : 0)); break;
            case Kind.TinyInt: U8(1); U8(Convert.ToByte(v, inv)); break;
            case Kind.SmallInt: U8(2); U16(Convert.ToInt16(v, inv)); break;
            case Kind.Int: U8(4); U32(v is uint u ? unchecked((int)u) : Convert.ToInt32(v, inv)); break;
            case Kind.BigInt: U8(8); U64((ulong)Convert.ToInt64(v, inv)); break;
            case Kind.Real: U8(4); U32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v, inv))); break;
            case Kind.Float: U8(8); U64((ulong)BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, inv))); break;
            case Kind.Decimal:
            {
                var d = decimal.Round(Convert.ToDecimal(v, inv), Math.Min((int)c.Scale, 28), MidpointRounding.AwayFromZero);
                var bits = decimal.GetBits(d);
                var mant = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                int sc = (bits[3] >> 16) & 0xFF;
                mant = sc < c.Scale ? mant * BigInteger.Pow(10, c.Scale - sc) : mant / BigInteger.Pow(10, sc - c.Scale);
                int len = DecLen(c.Prec);
                var mag = new byte[len - 1];
                mant.TryWriteBytes(mag, out _, isUnsigned: true);
                U8((byte)len); U8(d < 0 ? (byte)0 : (byte)1); Bytes(mag);
                break;
            }
            case Kind.NVarChar:
            {
                var s = Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, inv) ?? "");
                U16(s.Length); Bytes(s); break;
            }
            case Kind.NVarCharMax: Plp(Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, inv) ?? "")); break;
            case Kind.VarBinaryMax: Plp((byte[])v); break;
            case Kind.Guid: U8(16); Bytes(((Guid)v).ToByteArray()); break;
            case Kind.DateTime2:
            {
                var dt = v is DateOnly dd ? dd.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                if (dt.Kind == DateTimeKind.Utc) dt = dt.ToLocalTime();
                U8(8); UIntN((ulong)dt.TimeOfDay.Ticks, 5); UIntN((ulong)(dt.Date - DateTime.MinValue).Days, 3); break;
            }
            case Kind.Date:
            {
                int days = v is DateOnly dd ? dd.DayNumber : (((DateTime)v).Date - DateTime.MinValue).Days;
                U8(3); UIntN((ulong)days, 3); break;
            }
            case Kind.Time:
            {
                long ticks = v is TimeOnly to ? to.Ticks : ((TimeSpan)v).Ticks;
                U8(5); UIntN((ulong)ticks, 5); break;
            }
        }
    }

    void UIntN(ulong v, int n) { for (int i = 0; i < n; i++) U8((byte)(v >> (8 * i))); }
}

/// <summary>An error reported to the client with a SQL Server error number.</summary>
sealed class TsqlError(int number, string message) : Exception(message)
{
    public int Number { get; } = number;
}
