// SQL Server stand-in for pHub: a TDS listener on 127.0.0.1 that runs each stored procedure as the
// PostgreSQL function of the same name.
//
// Usage: dotnet TdsStub.dll <port> <npgsql-connection-string>
//
// It speaks only the part of TDS 7.4 that System.Data.SqlClient (Mono 6.8, corefx) uses: PRELOGIN
// without encryption, LOGIN7 with any credentials, RPC requests, SQL batches and attention. An RPC
// for [sp_Name] with parameters @a, @b runs `SELECT * FROM sp_name(a => $1, b => $2)`. Output
// parameters are not passed; they are answered from the columns of the same name in the first row.
// Otherwise the rows go back as a result set. PostgreSQL errors become SQL Server errors (50000).

using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace TdsStub;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        if (args.Length != 2 || !ushort.TryParse(args[0], out ushort port))
        {
            Console.Error.WriteLine("usage: TdsStub <port> <npgsql-connection-string>");
            return 2;
        }
        await using var db = NpgsqlDataSource.Create(args[1]);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        int spid = 50;
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            var session = new Session(client, db, (ushort)Interlocked.Increment(ref spid));
            _ = Task.Run(session.RunAsync);
        }
    }
}

/// <summary>One client connection, served request by request on one PostgreSQL connection.</summary>
sealed class Session(TcpClient client, NpgsqlDataSource db, ushort spid)
{
    const byte PacketBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketAttention = 0x06,
        PacketLogin = 0x10, PacketPrelogin = 0x12;
    const int DefaultPacketSize = 4096;

    readonly NetworkStream net = client.GetStream();
    NpgsqlConnection? pg;
    int packetSize = DefaultPacketSize;

    public async Task RunAsync()
    {
        client.NoDelay = true;
        try
        {
            while (await ReadMessageAsync() is { } message)
            {
                var (type, payload) = message;
                var reply = new TdsWriter();
                int newPacketSize = packetSize;
                try
                {
                    switch (type)
                    {
                        case PacketPrelogin: Prelogin(reply); break;
                        case PacketLogin: newPacketSize = Login(reply, payload); break;
                        case PacketBatch: await BatchAsync(reply, payload); break;
                        case PacketRpc: await RpcAsync(reply, payload); break;
                        case PacketAttention: reply.Done(Tok.Done, DoneStatus.Attention, 0); break;
                        default: throw new NotSupportedException($"TDS packet type 0x{type:X2} is not supported");
                    }
                }
                catch (Exception ex) when (ex is not IOException)
                {
                    // A request the stub could not even parse: answer it as a failed batch.
                    Report("request", ex.Message);
                    reply = new TdsWriter();
                    reply.Error(ex.Message, "");
                    reply.Done(Tok.Done, DoneStatus.Error, 0);
                }
                await SendAsync(reply.ToArray());
                packetSize = newPacketSize;
            }
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception ex) { Report($"connection {spid}", ex.Message); }
        finally
        {
            if (pg != null) await pg.DisposeAsync();
            client.Dispose();
        }
    }

    static void Report(string what, string message) =>
        Console.Error.WriteLine($"tds: {what}: {message.ReplaceLineEndings(" ")}");

    // ---- Packets ----

    /// <summary>Reads packets up to the end-of-message one; null when the client has gone.</summary>
    async Task<(byte Type, byte[] Payload)?> ReadMessageAsync()
    {
        var header = new byte[8];
        var body = new MemoryStream();
        while (true)
        {
            if (await net.ReadAtLeastAsync(header, 8, throwOnEndOfStream: false) < 8) return null;
            int length = header[2] << 8 | header[3];
            if (length < 8) throw new InvalidDataException("bad TDS packet length");
            var data = new byte[length - 8];
            await net.ReadExactlyAsync(data);
            body.Write(data);
            if ((header[1] & 0x01) != 0) return (header[0], body.ToArray());
        }
    }

    /// <summary>Sends one reply message split into packets of the negotiated size.</summary>
    async Task SendAsync(byte[] payload)
    {
        int chunk = packetSize - 8, pos = 0;
        byte packetId = 0;
        do
        {
            int n = Math.Min(chunk, payload.Length - pos);
            var packet = new byte[n + 8];
            packet[0] = PacketReply;
            packet[1] = (byte)(pos + n == payload.Length ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[4] = (byte)(spid >> 8);
            packet[5] = (byte)spid;
            packet[6] = ++packetId;
            Array.Copy(payload, pos, packet, 8, n);
            await net.WriteAsync(packet);
            pos += n;
        } while (pos < payload.Length);
    }

    // ---- Handshake ----

    static void Prelogin(TdsWriter w)
    {
        (byte Option, byte[] Data)[] options =
        [
            (0x00, [15, 0, 0x07, 0xD0, 0, 0]), // VERSION 15.0.2000.0
            (0x01, [0x02]),                    // ENCRYPTION: ENCRYPT_NOT_SUP
            (0x02, [0x00]),                    // INSTOPT: instance matches
            (0x03, []),                        // THREADID
            (0x04, [0x00]),                    // MARS off
        ];
        int offset = options.Length * 5 + 1;
        foreach (var (option, data) in options)
        {
            w.U8(option);
            w.U16BE(offset);
            w.U16BE(data.Length);
            offset += data.Length;
        }
        w.U8(0xFF);
        foreach (var (_, data) in options) w.Bytes(data);
    }

    /// <summary>Accepts any LOGIN7 and returns the packet size to use from now on.</summary>
    static int Login(TdsWriter w, byte[] login)
    {
        var r = new TdsReader(login);
        r.Skip(8);
        int size = (int)r.U32();
        size = size == 0 ? DefaultPacketSize : Math.Clamp(size, 512, 32767);
        r.Skip(68 - 12);
        int dbOffset = r.U16(), dbLength = r.U16();
        string database = dbLength > 0 ? Encoding.Unicode.GetString(login, dbOffset, dbLength * 2) : "master";

        w.EnvChange(1, database, "master");
        w.U8(Tok.EnvChange); // collation SQL_Latin1_General_CP1_CI_AS
        w.U16(1 + 1 + TdsType.Collation.Length + 1);
        w.U8(7);
        w.U8(TdsType.Collation.Length);
        w.Bytes(TdsType.Collation);
        w.U8(0);
        w.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), DefaultPacketSize.ToString(CultureInfo.InvariantCulture));

        const string program = "TdsStub";
        w.U8(Tok.LoginAck);
        w.U16(1 + 4 + 1 + program.Length * 2 + 4);
        w.U8(1);                    // interface: SQL_TSQL
        w.Bytes([0x74, 0, 0, 0x04]); // TDS 7.4
        w.BVarChar(program);
        w.Bytes([15, 0, 0x07, 0xD0]);
        w.Done(Tok.Done, 0, 0);
        return size;
    }

    // ---- Requests ----

    async Task<NpgsqlConnection> PgAsync()
    {
        if (pg is { State: ConnectionState.Open }) return pg;
        if (pg != null) await pg.DisposeAsync();
        pg = null;
        return pg = await db.OpenConnectionAsync();
    }

    async Task BatchAsync(TdsWriter w, byte[] payload)
    {
        var r = new TdsReader(payload);
        r.SkipAllHeaders();
        string sql = r.Chars(r.Remaining / 2);
        var reply = new TdsWriter();
        try
        {
            await using var cmd = new NpgsqlCommand(sql, await PgAsync());
            await using var rd = await cmd.ExecuteReaderAsync();
            foreach (var set in await ReadResultSetsAsync(rd)) reply.ResultSet(set, Tok.Done);
            int affected = rd.RecordsAffected;
            reply.Done(Tok.Done, affected >= 0 ? DoneStatus.Count : 0, Math.Max(affected, 0));
            w.Bytes(reply.ToArray());
        }
        catch (Exception ex)
        {
            string message = ErrorText(ex);
            Report("batch", message);
            w.Error(message, "");
            w.Done(Tok.Done, DoneStatus.Error, 0);
        }
    }

    sealed record Param(string Name, byte Status, TdsType Type, object Value)
    {
        public bool Output => (Status & 0x01) != 0;
        public bool Default => (Status & 0x02) != 0;
        public string Column => Name.TrimStart('@').ToLowerInvariant();
    }

    async Task RpcAsync(TdsWriter w, byte[] payload)
    {
        var r = new TdsReader(payload);
        r.SkipAllHeaders();
        while (r.Remaining > 0)
        {
            int nameLength = r.U16();
            string proc = nameLength == 0xFFFF ? ProcIdName(r.U16()) : r.Chars(nameLength);
            r.U16(); // option flags
            var ps = new List<Param>();
            while (r.Remaining > 0 && r.Peek < 0xFE)
            {
                string name = r.Chars(r.U8());
                byte status = r.U8();
                var type = TdsType.Read(r);
                ps.Add(new Param(name, status, type, type.ReadValue(r)));
            }
            bool more = r.Remaining > 0;
            if (more) r.U8(); // batch separator
            await RunProcAsync(w, proc, ps, more);
        }
    }

    static string ProcIdName(int id) => id == 10
        ? "sp_executesql"
        : throw new NotSupportedException($"RPC procedure id {id} is not supported");

    async Task RunProcAsync(TdsWriter w, string proc, List<Param> ps, bool more)
    {
        var reply = new TdsWriter();
        try
        {
            string name = proc.Replace("[", "").Replace("]", "");
            name = name[(name.LastIndexOf('.') + 1)..].ToLowerInvariant();
            var (sql, inputs) = name == "sp_executesql" ? ExecuteSql(ps) : CallFunction(name, ps);

            await using var cmd = new NpgsqlCommand(sql, await PgAsync());
            foreach (var p in inputs) cmd.Parameters.Add(new NpgsqlParameter { Value = ToPostgres(p.Value) });
            await using var rd = await cmd.ExecuteReaderAsync();
            if (ps.Any(p => p.Output))
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (await rd.ReadAsync())
                    for (int i = 0; i < rd.FieldCount; i++) row.TryAdd(rd.GetName(i), rd.GetValue(i));
                reply.ReturnStatus(0);
                for (int i = 0; i < ps.Count; i++)
                {
                    var p = ps[i];
                    if (p.Output) reply.ReturnValue(i, p.Name, p.Type.Writable(), row.GetValueOrDefault(p.Column, p.Value));
                }
            }
            else
            {
                foreach (var set in await ReadResultSetsAsync(rd)) reply.ResultSet(set, Tok.DoneInProc);
                reply.ReturnStatus(0);
            }
            reply.Done(Tok.DoneProc, more ? DoneStatus.More : 0, 0);
            w.Bytes(reply.ToArray());
        }
        catch (Exception ex)
        {
            string message = ErrorText(ex);
            Report(proc, message);
            w.Error(message, proc);
            w.Done(Tok.DoneProc, DoneStatus.Error | (more ? DoneStatus.More : 0), 0);
        }
    }

    /// <summary>sp_name(@a, @b) -> SELECT * FROM "sp_name"("a" => $1, "b" => $2).</summary>
    static (string, List<Param>) CallFunction(string name, List<Param> ps)
    {
        var inputs = ps.Where(p => !p.Output && !p.Default).ToList();
        var args = inputs.Select((p, i) => p.Name.Length == 0 ? $"${i + 1}" : $"{Quote(p.Column)} => ${i + 1}");
        return ($"SELECT * FROM {Quote(name)}({string.Join(", ", args)})", inputs);
    }

    /// <summary>sp_executesql: statement, declarations, then the parameters, which become $n.</summary>
    static (string, List<Param>) ExecuteSql(List<Param> ps)
    {
        if (ps.Count == 0 || ps[0].Value is not string statement)
            throw new ArgumentException("sp_executesql needs a statement");
        var inputs = ps.Skip(2).Where(p => !p.Output && !p.Default).ToList();
        var index = inputs.Select((p, i) => (p.Column, i)).ToDictionary(x => x.Column, x => x.i + 1);
        string sql = Regex.Replace(statement, @"@(\w+)",
            m => index.TryGetValue(m.Groups[1].Value.ToLowerInvariant(), out int n) ? $"${n}" : m.Value);
        return (sql, inputs);
    }

    static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

    static object ToPostgres(object value) => value switch
    {
        DateTimeOffset d => d.ToUniversalTime(),
        _ => value,
    };

    static string ErrorText(Exception ex) => ex is PostgresException pg ? pg.MessageText : ex.Message;

    /// <summary>Buffers every result set that has columns, with TDS types chosen from the values.</summary>
    static async Task<List<ResultSet>> ReadResultSetsAsync(NpgsqlDataReader rd)
    {
        var sets = new List<ResultSet>();
        do
        {
            int n = rd.FieldCount;
            if (n == 0 || (n == 1 && rd.GetPostgresType(0).InternalName == "void")) continue;
            var rows = new List<object[]>();
            while (await rd.ReadAsync())
            {
                var row = new object[n];
                rd.GetValues(row);
                rows.Add(row);
            }
            var names = new string[n];
            var types = new TdsType[n];
            for (int i = 0; i < n; i++)
            {
                names[i] = rd.GetName(i);
                types[i] = TdsType.ForColumn(rd.GetPostgresType(i).InternalName, rd.GetDataTypeName(i),
                    rows.Select(row => row[i]));
            }
            sets.Add(new ResultSet(names, types, rows));
        } while (await rd.NextResultAsync());
        return sets;
    }
}

sealed record ResultSet(string[] Names, TdsType[] Types, List<object[]> Rows);

static class Tok
{
    public const byte ColMetadata = 0x81, Error = 0xAA, ReturnValue = 0xAC, LoginAck = 0xAD,
        ReturnStatus = 0x79, Row = 0xD1, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
}

static class DoneStatus
{
    public const int More = 0x01, Error = 0x02, Count = 0x10, Attention = 0x20;
}

/// <summary>A TDS TYPE_INFO: the type code with its length, precision and scale.</summary>
sealed record TdsType(byte Code, int MaxLen = 0, byte Precision = 0, byte Scale = 0)
{
    public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, Guid = 0x24,
        DecimalN = 0x6A, NumericN = 0x6C, NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF,
        VarBinary = 0xA5, Binary = 0xAD, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B;

    /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    const int Plp = 0xFFFF;
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    bool UShortLength => Code is NVarChar or NChar or VarChar or Char or VarBinary or Binary;

    public static TdsType Read(TdsReader r)
    {
        byte code = r.U8();
        switch (code)
        {
            case IntN or BitN or FltN or MoneyN or DateTimeN or Guid:
                return new(code, r.U8());
            case DecimalN or NumericN:
                return new(code, r.U8(), r.U8(), r.U8());
            case NVarChar or NChar or VarChar or Char:
                var text = new TdsType(code, r.U16());
                r.Skip(Collation.Length);
                return text;
            case VarBinary or Binary:
                return new(code, r.U16());
            case DateN:
                return new(code);
            case TimeN or DateTime2N or DateTimeOffsetN:
                return new(code, Scale: r.U8());
            default:
                throw new NotSupportedException($"TDS parameter type 0x{code:X2} is not supported");
        }
    }

    public object ReadValue(TdsReader r)
    {
        if (UShortLength)
        {
            byte[]? data;
            if (MaxLen == Plp) data = r.Plp();
            else
            {
                int length = r.U16();
                data = length == 0xFFFF ? null : r.Bytes(length);
            }
            if (data == null) return DBNull.Value;
            return Code switch
            {
                NVarChar or NChar => Encoding.Unicode.GetString(data),
                VarChar or Char => Encoding.Latin1.GetString(data),
                _ => data,
            };
        }
        int n = r.U8();
        if (n == 0) return DBNull.Value;
        switch (Code)
        {
            case IntN: return n switch { 1 or 2 => (object)(short)r.Le(n), 4 => (int)r.Le(4), _ => r.Le(8) };
            case BitN: return r.U8() != 0;
            case FltN: return n == 4 ? BitConverter.Int32BitsToSingle((int)r.Le(4)) : (object)BitConverter.Int64BitsToDouble(r.Le(8));
            case MoneyN:
                if (n == 4) return (int)r.Le(4) / 10000m;
                long high = (int)r.Le(4);
                return (high << 32 | r.Le(4)) / 10000m;
            case DateTimeN:
                if (n == 4) return Epoch1900.AddDays(r.Le(2)).AddMinutes(r.Le(2));
                var day = Epoch1900.AddDays((int)r.Le(4));
                return day.AddTicks((r.Le(4) * 100000 + 1) / 3); // 1/300 s units, rounded
            case Guid: return new System.Guid(r.Bytes(16));
            case DecimalN or NumericN:
                bool negative = r.U8() == 0;
                var bits = decimal.GetBits((decimal)new BigInteger(r.Bytes(n - 1), isUnsigned: true));
                return new decimal(bits[0], bits[1], bits[2], negative, Scale);
            case DateN: return DateOnly.FromDayNumber((int)r.Le(3));
            case TimeN: return new TimeOnly(r.Le(n) * TimeFactor);
            case DateTime2N:
            {
                long time = r.Le(n - 3) * TimeFactor;
                return new DateTime(r.Le(3) * TimeSpan.TicksPerDay + time);
            }
            default: // DateTimeOffsetN: UTC date and time, then the offset, which PostgreSQL needs not
            {
                long time = r.Le(n - 5) * TimeFactor;
                var utc = new DateTime(r.Le(3) * TimeSpan.TicksPerDay + time, DateTimeKind.Utc);
                r.Skip(2);
                return new DateTimeOffset(utc);
            }
        }
    }

    long TimeFactor => (long)Math.Pow(10, 7 - Scale);

    int TimeLength => Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;

    /// <summary>The result column type for a PostgreSQL type and the values it holds.</summary>
    public static TdsType ForColumn(string pgType, string displayName, IEnumerable<object> values) => pgType switch
    {
        "int2" => new(IntN, 2),
        "int4" => new(IntN, 4),
        "int8" => new(IntN, 8),
        "float4" => new(FltN, 4),
        "float8" => new(FltN, 8),
        "numeric" => new(DecimalN, 17, 38, NumericScale(displayName, values)),
        "bool" => new(BitN, 1),
        "date" => new(DateN),
        "timestamp" or "timestamptz" => new(DateTime2N, Scale: 7),
        "time" => new(TimeN, Scale: 7),
        _ => new(NVarChar, values.Any(v => v is not DBNull && Text(v).Length > 4000) ? Plp : 8000),
    };

    static byte NumericScale(string displayName, IEnumerable<object> values)
    {
        var typmod = Regex.Match(displayName, @"\(\d+,\s*(\d+)\)");
        int scale = typmod.Success
            ? int.Parse(typmod.Groups[1].Value, CultureInfo.InvariantCulture)
            : values.OfType<decimal>().Select(d => (int)d.Scale).DefaultIfEmpty(0).Max();
        return (byte)Math.Min(scale, 28);
    }

    /// <summary>The type to answer an output parameter with: the declared one where this stub can write it.</summary>
    public TdsType Writable() => Code switch
    {
        IntN or BitN or FltN or DateN or TimeN or DateTime2N => this,
        DateTimeN => new(DateTimeN, 8),
        DecimalN or NumericN => new(DecimalN, 17, Precision, Math.Min(Scale, (byte)28)),
        NVarChar => this,
        _ => new(NVarChar, Plp),
    };

    public void WriteInfo(TdsWriter w)
    {
        w.U8(Code);
        switch (Code)
        {
            case IntN or BitN or FltN or DateTimeN: w.U8(MaxLen); break;
            case DecimalN: w.U8(17); w.U8(Precision); w.U8(Scale); break;
            case NVarChar: w.U16(MaxLen); w.Bytes(Collation); break;
            case TimeN or DateTime2N: w.U8(Scale); break;
        }
    }

    public void WriteValue(TdsWriter w, object value)
    {
        if (value is DBNull or null)
        {
            if (Code != NVarChar) w.U8(0);
            else if (MaxLen == Plp) w.Le(-1, 8);
            else w.U16(0xFFFF);
            return;
        }
        switch (Code)
        {
            case IntN: w.U8(MaxLen); w.Le(Convert.ToInt64(value, CultureInfo.InvariantCulture), MaxLen); break;
            case BitN: w.U8(1); w.U8(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0); break;
            case FltN:
                w.U8(MaxLen);
                if (MaxLen == 4) w.Le(BitConverter.SingleToInt32Bits(Convert.ToSingle(value, CultureInfo.InvariantCulture)), 4);
                else w.Le(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value, CultureInfo.InvariantCulture)), 8);
                break;
            case DecimalN:
            {
                decimal d = Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), Scale, MidpointRounding.AwayFromZero);
                int[] bits = decimal.GetBits(d);
                var magnitude = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                magnitude *= BigInteger.Pow(10, Scale - (bits[3] >> 16 & 0xFF));
                var bytes = new byte[16];
                magnitude.TryWriteBytes(bytes, out _, isUnsigned: true);
                w.U8(17);
                w.U8(d < 0 ? 0 : 1);
                w.Bytes(bytes);
                break;
            }
            case DateTimeN:
            {
                var t = ToDateTime(value);
                long ticks300 = (t.TimeOfDay.Ticks * 3 + 50000) / 100000;
                int days = (t.Date - Epoch1900).Days;
                if (ticks300 == 300L * 86400) (days, ticks300) = (days + 1, 0);
                w.U8(8);
                w.Le(days, 4);
                w.Le(ticks300, 4);
                break;
            }
            case DateN: w.U8(3); w.Le(DateOnly.FromDateTime(ToDateTime(value)).DayNumber, 3); break;
            case TimeN: w.U8(TimeLength); w.Le(ToTime(value).Ticks / TimeFactor, TimeLength); break;
            case DateTime2N:
            {
                var t = ToDateTime(value);
                w.U8(TimeLength + 3);
                w.Le(t.TimeOfDay.Ticks / TimeFactor, TimeLength);
                w.Le(DateOnly.FromDateTime(t).DayNumber, 3);
                break;
            }
            default: // NVarChar
            {
                string s = Text(value);
                if (MaxLen != Plp && s.Length > MaxLen / 2) s = s[..(MaxLen / 2)];
                var bytes = Encoding.Unicode.GetBytes(s);
                if (MaxLen == Plp)
                {
                    w.Le(bytes.Length, 8);
                    if (bytes.Length > 0) { w.Le(bytes.Length, 4); w.Bytes(bytes); }
                    w.Le(0, 4);
                }
                else
                {
                    w.U16(bytes.Length);
                    w.Bytes(bytes);
                }
                break;
            }
        }
    }

    static string Text(object value) => value switch
    {
        string s => s,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "",
    };

    static DateTime ToDateTime(object value) => value switch
    {
        DateTime { Kind: DateTimeKind.Utc } d => d.ToLocalTime(),
        DateTime d => d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset d => d.LocalDateTime,
        _ => Convert.ToDateTime(value, CultureInfo.InvariantCulture),
    };

    static TimeSpan ToTime(object value) => value switch
    {
        TimeSpan t => t,
        TimeOnly t => t.ToTimeSpan(),
        DateTime d => d.TimeOfDay,
        _ => TimeSpan.Parse(Text(value), CultureInfo.InvariantCulture),
    };
}

/// <summary>Reads little-endian TDS values from one request message.</summary>
sealed class TdsReader(byte[] buffer)
{
    int pos;

    public int Remaining => buffer.Length - pos;
    public byte Peek => buffer[pos];

    public byte U8() => buffer[pos++];
    public int U16() => (int)Le(2);
    public uint U32() => (uint)Le(4);
    public void Skip(int n) => pos += n;

    public long Le(int n)
    {
        if (n > Remaining) throw new InvalidDataException("TDS message ends early");
        long v = 0;
        for (int i = 0; i < n; i++) v |= (long)buffer[pos++] << (8 * i);
        return v;
    }

    public byte[] Bytes(int n)
    {
        if (n > Remaining) throw new InvalidDataException("TDS message ends early");
        var b = buffer.AsSpan(pos, n).ToArray();
        pos += n;
        return b;
    }

    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));

    public void SkipAllHeaders() => Skip((int)U32() - 4);

    /// <summary>A PLP value: total length (or null/unknown marker), then chunks up to an empty one.</summary>
    public byte[]? Plp()
    {
        if (Le(8) == -1) return null;
        var data = new MemoryStream();
        for (int n; (n = (int)U32()) != 0;) data.Write(Bytes(n));
        return data.ToArray();
    }
}

/// <summary>Builds one reply message out of TDS tokens.</summary>
sealed class TdsWriter
{
    readonly MemoryStream ms = new();

    public byte[] ToArray() => ms.ToArray();

    public void U8(int v) => ms.WriteByte((byte)v);
    public void U16(int v) => Le(v, 2);
    public void U16BE(int v) { U8(v >> 8); U8(v); }
    public void Bytes(ReadOnlySpan<byte> b) => ms.Write(b);

    public void Le(long v, int n)
    {
        for (int i = 0; i < n; i++) U8((int)(v >> (8 * i)));
    }

    public void BVarChar(string s)
    {
        if (s.Length > 255) s = s[..255];
        U8(s.Length);
        Bytes(Encoding.Unicode.GetBytes(s));
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        U8(Tok.EnvChange);
        U16(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
        U8(type);
        BVarChar(newValue);
        BVarChar(oldValue);
    }

    public void Done(byte token, int status, long rowCount, int command = 0)
    {
        U8(token);
        U16(status);
        U16(command);
        Le(rowCount, 8);
    }

    public void Error(string message, string proc)
    {
        const string server = "TdsStub";
        if (message.Length > 4000) message = message[..4000];
        if (proc.Length > 128) proc = proc[..128];
        U8(Tok.Error);
        U16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4);
        Le(50000, 4);
        U8(1);  // state
        U8(16); // class
        U16(message.Length);
        Bytes(Encoding.Unicode.GetBytes(message));
        BVarChar(server);
        BVarChar(proc);
        Le(1, 4); // line
    }

    public void ReturnStatus(int status)
    {
        U8(Tok.ReturnStatus);
        Le(status, 4);
    }

    public void ReturnValue(int ordinal, string name, TdsType type, object value)
    {
        U8(Tok.ReturnValue);
        U16(ordinal);
        BVarChar(name);
        U8(0x01); // output parameter
        Le(0, 4); // user type
        U16(0);   // flags
        type.WriteInfo(this);
        type.WriteValue(this, value);
    }

    public void ResultSet(ResultSet set, byte doneToken)
    {
        U8(Tok.ColMetadata);
        U16(set.Names.Length);
        for (int i = 0; i < set.Names.Length; i++)
        {
            Le(0, 4); // user type
            U16(0x01); // flags: nullable
            set.Types[i].WriteInfo(this);
            BVarChar(set.Names[i]);
        }
        foreach (var row in set.Rows)
        {
            U8(Tok.Row);
            for (int i = 0; i < row.Length; i++) set.Types[i].WriteValue(this, row[i]);
        }
        const int select = 0xC1;
        Done(doneToken, DoneStatus.More | DoneStatus.Count, set.Rows.Count, select);
    }
}
