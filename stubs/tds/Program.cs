// SQL Server stand-in for pHub: a TDS listener on 127.0.0.1 that runs each stored procedure as the
// PostgreSQL function of the same name.
//
// Usage: dotnet TdsStub.dll <port> <npgsql-connection-string>
//
// It speaks only the part of TDS 7.4 that Mono's System.Data.SqlClient uses here: PRELOGIN without
// encryption, LOGIN7 with any credentials, RPC requests and SQL batches. An RPC for [sp_Name] with
// parameters @a, @b runs SELECT * FROM "sp_name"("a" => $1, "b" => $2). Output parameters are not
// passed; they are answered from the columns of the same name in the first row. Otherwise the rows
// go back as result sets. PostgreSQL errors become SQL Server errors (50000).

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace TdsStub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                Session session = new Session(listener.AcceptTcpClient(), args[1]);
                new Thread(session.run).Start();
            }
        }
    }

    /// <summary>
    /// One client connection, served request by request on one PostgreSQL connection.
    /// </summary>
    public class Session
    {
        const byte PacketBatch = 0x01, PacketRpc = 0x03, PacketReply = 0x04, PacketLogin = 0x10, PacketPrelogin = 0x12;
        const int PacketSize = 4096;

        private TcpClient client;
        private NetworkStream net;
        private NpgsqlConnection pg;

        public Session(TcpClient client, string connectionString)
        {
            this.client = client;
            net = client.GetStream();
            pg = new NpgsqlConnection(connectionString);
        }

        public void run()
        {
            try
            {
                byte[] header = new byte[8];
                while (net.ReadAtLeast(header, 8, false) == 8)
                {
                    // A message is a run of packets up to the one that ends it.
                    MemoryStream message = new MemoryStream();
                    while (true)
                    {
                        byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                        net.ReadExactly(data, 0, data.Length);
                        message.Write(data, 0, data.Length);
                        if ((header[1] & 0x01) != 0) break;
                        net.ReadExactly(header, 0, 8);
                    }
                    TdsReader r = new TdsReader(message.ToArray());
                    TdsWriter w = new TdsWriter();
                    switch (header[0])
                    {
                        case PacketPrelogin: prelogin(w); break;
                        case PacketLogin: login(w, r); break;
                        case PacketBatch: batch(w, r); break;
                        case PacketRpc: rpc(w, r); break;
                        // Any other packet type, such as an attention request, throws here and
                        // ends the session, because run's catch closes both connections. SQL
                        // Server instead acknowledges an attention with a DONE token.
                        default: throw new NotSupportedException("TDS packet type " + header[0]);
                    }
                    send(w.toArray());
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("tds: " + ex.Message);
            }
            finally
            {
                pg.Dispose();
                client.Dispose();
            }
        }

        /// <summary>
        /// Sends one reply message split into packets.
        /// </summary>
        private void send(byte[] payload)
        {
            int pos = 0;
            byte packetId = 0;
            do
            {
                int n = Math.Min(PacketSize - 8, payload.Length - pos);
                byte[] packet = new byte[n + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(pos + n == payload.Length ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = ++packetId;
                Array.Copy(payload, pos, packet, 8, n);
                net.Write(packet, 0, packet.Length);
                pos += n;
            } while (pos < payload.Length);
        }

        /// <summary>
        /// The server's version (15.0.2000) and ENCRYPT_NOT_SUP.
        /// </summary>
        private static void prelogin(TdsWriter w)
        {
            w.bytes(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 0x02 });
        }

        /// <summary>
        /// Accepts any LOGIN7: the client's database, the collation its strings take, and the LOGINACK.
        /// </summary>
        private static void login(TdsWriter w, TdsReader r)
        {
            r.skip(68);
            int dbOffset = r.u16();
            int dbLength = r.u16();
            r.seek(dbOffset);
            string database = r.chars(dbLength);

            // The database named in LOGIN7 is echoed back unchecked, with master as the old value.
            // The PostgreSQL database comes from the connection string alone, whereas SQL Server
            // refuses a login to a database that does not exist.
            w.envChange(1, database, "master");
            w.u8(Tok.EnvChange);
            w.u16(3 + TdsType.Collation.Length);
            w.u8(7);
            w.u8(TdsType.Collation.Length);
            w.bytes(TdsType.Collation);
            w.u8(0);

            w.u8(Tok.LoginAck);
            w.u16(1 + 4 + 1 + "TdsStub".Length * 2 + 4);
            w.u8(1);                                   // interface: SQL_TSQL
            w.bytes(new byte[] { 0x74, 0, 0, 0x04 }); // TDS 7.4
            w.bVarChar("TdsStub");
            w.bytes(new byte[] { 15, 0, 0x07, 0xD0 });
            w.done(Tok.Done, 0, 0, 0);
        }

        private NpgsqlConnection connection()
        {
            if (pg.State != ConnectionState.Open)
            {
                pg.Close();
                pg.Open();
            }
            return pg;
        }

        private void batch(TdsWriter w, TdsReader r)
        {
            r.skipHeaders();
            string sql = r.chars(r.remaining() / 2);
            TdsWriter reply = new TdsWriter();
            try
            {
                // The batch text reaches PostgreSQL unchanged, so it must be PostgreSQL SQL,
                // whereas SQL Server would parse it as T-SQL.
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, connection()))
                {
                    using (NpgsqlDataReader rd = cmd.ExecuteReader())
                    {
                        writeResultSets(reply, rd, Tok.Done);
                    }
                }
                reply.done(Tok.Done, 0, 0, 0);
                w.bytes(reply.toArray());
            }
            catch (Exception ex)
            {
                string message = errorText(ex);
                Console.Error.WriteLine("tds: batch: " + message);
                w.error(message, "");
                w.done(Tok.Done, DoneStatus.Error, 0, 0);
            }
        }

        /// <summary>
        /// One RPC: the procedure's name (sp_executesql, the only one sent by its id 10, or the
        /// caller's), its option flags, then its parameters.
        /// </summary>
        private void rpc(TdsWriter w, TdsReader r)
        {
            r.skipHeaders();
            int nameLength = r.u16();
            string proc = "sp_executesql";
            // Any procedure id, not only 10, is taken as sp_executesql. SQL Server runs other ids
            // as other system procedures, such as 11 for sp_prepare.
            if (nameLength == 0xFFFF)
                r.u16();
            else
                proc = r.chars(nameLength);
            r.u16();
            List<Param> ps = new List<Param>();
            while (r.remaining() > 0)
            {
                ps.Add(new Param(r));
            }

            TdsWriter reply = new TdsWriter();
            try
            {
                string name = proc.Replace("[", "").Replace("]", "").ToLowerInvariant();
                List<Param> inputs = new List<Param>();
                string sql;
                if (name == "sp_executesql")
                    sql = executeSql(ps, inputs);
                else
                    sql = callFunction(name, ps, inputs);

                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, connection()))
                {
                    foreach (Param p in inputs)
                    {
                        cmd.Parameters.Add(new NpgsqlParameter(null, p.value));
                    }
                    using (NpgsqlDataReader rd = cmd.ExecuteReader())
                    {
                        // When any parameter is output, only the first row of the first result set
                        // is read, for the output values, and no rows are sent back. SQL Server
                        // sends a procedure's result sets as well as its output values.
                        if (ps.Exists(delegate(Param p) { return p.output; }))
                            writeOutputs(reply, rd, ps);
                        else
                        {
                            writeResultSets(reply, rd, Tok.DoneInProc);
                            reply.returnStatus();
                        }
                    }
                }
                reply.done(Tok.DoneProc, 0, 0, 0);
                w.bytes(reply.toArray());
            }
            catch (Exception ex)
            {
                string message = errorText(ex);
                Console.Error.WriteLine("tds: " + proc + ": " + message);
                w.error(message, proc);
                w.done(Tok.DoneProc, DoneStatus.Error, 0, 0);
            }
        }

        private static string errorText(Exception ex)
        {
            PostgresException pgError = ex as PostgresException;
            if (pgError != null) return pgError.MessageText;
            return ex.Message;
        }

        /// <summary>
        /// sp_name(@a, @b) -> SELECT * FROM "sp_name"("a" => $1, "b" => $2), with the parameters
        /// that are neither output nor DEFAULT.
        /// </summary>
        private static string callFunction(string name, List<Param> ps, List<Param> inputs)
        {
            List<string> args = new List<string>();
            foreach (Param p in ps)
            {
                if (p.output || p.isDefault) continue;
                inputs.Add(p);
                args.Add("\"" + p.column() + "\" => $" + inputs.Count);
            }
            return "SELECT * FROM \"" + name + "\"(" + string.Join(", ", args) + ")";
        }

        /// <summary>
        /// sp_executesql: the statement, its declarations, then the parameters, whose @names
        /// become $n.
        /// </summary>
        private static string executeSql(List<Param> ps, List<Param> inputs)
        {
            Dictionary<string, int> index = new Dictionary<string, int>();
            for (int i = 2; i < ps.Count; i++)
            {
                inputs.Add(ps[i]);
                index[ps[i].column()] = inputs.Count;
            }
            return Regex.Replace((string)ps[0].value, @"@(\w+)", delegate(Match m)
            {
                int n;
                if (index.TryGetValue(m.Groups[1].Value.ToLowerInvariant(), out n))
                    return "$" + n;
                return m.Value;
            });
        }

        /// <summary>
        /// Answers each output parameter from the column of its name in the first row, or with
        /// the value it came with.
        /// </summary>
        private static void writeOutputs(TdsWriter w, NpgsqlDataReader rd, List<Param> ps)
        {
            Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (rd.Read())
            {
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    row[rd.GetName(i)] = rd.GetValue(i);
                }
            }
            w.returnStatus();
            for (int i = 0; i < ps.Count; i++)
            {
                Param p = ps[i];
                if (!p.output) continue;
                object value;
                if (!row.TryGetValue(p.column(), out value)) value = p.value;
                w.u8(Tok.ReturnValue);
                w.u16(i);
                w.bVarChar(p.name);
                w.u8(0x01); // output parameter
                w.le(0, 4); // user type
                w.u16(0);   // flags
                p.type.writeInfo(w);
                p.type.writeValue(w, value);
            }
        }

        /// <summary>
        /// Writes every result set that has columns, each ended by a DONE token of the given kind.
        /// </summary>
        private static void writeResultSets(TdsWriter w, NpgsqlDataReader rd, byte doneToken)
        {
            do
            {
                if (rd.FieldCount == 0 || rd.GetDataTypeName(0) == "void") continue;
                TdsType[] types = new TdsType[rd.FieldCount];
                w.u8(Tok.ColMetadata);
                w.u16(types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    types[i] = TdsType.forColumn(rd.GetFieldType(i));
                    w.le(0, 4);  // user type
                    w.u16(0x01); // flags: nullable
                    types[i].writeInfo(w);
                    w.bVarChar(rd.GetName(i));
                }
                int rows = 0;
                while (rd.Read())
                {
                    w.u8(Tok.Row);
                    for (int i = 0; i < types.Length; i++)
                    {
                        types[i].writeValue(w, rd.GetValue(i));
                    }
                    rows++;
                }
                w.done(doneToken, DoneStatus.More | DoneStatus.Count, rows, 0xC1); // SELECT
            } while (rd.NextResult());
        }
    }

    /// <summary>
    /// One RPC parameter: its name, status (output, DEFAULT), type and value.
    /// </summary>
    public class Param
    {
        public string name;
        public bool output, isDefault;
        public TdsType type;
        public object value;

        public Param(TdsReader r)
        {
            name = r.chars(r.u8());
            int status = r.u8();
            output = (status & 0x01) != 0;
            isDefault = (status & 0x02) != 0;
            type = TdsType.read(r);
            value = type.readValue(r);
        }

        /// <summary>
        /// The name as PostgreSQL's argument or column: @isOEM -> isoem.
        /// </summary>
        public string column()
        {
            return name.TrimStart('@').ToLowerInvariant();
        }
    }

    public class Tok
    {
        public const byte ColMetadata = 0x81, Error = 0xAA, ReturnValue = 0xAC, LoginAck = 0xAD,
            ReturnStatus = 0x79, Row = 0xD1, EnvChange = 0xE3, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    }

    public class DoneStatus
    {
        public const int More = 0x01, Error = 0x02, Count = 0x10;
    }

    /// <summary>
    /// The TDS types of the parameters the site sends (int, bit, nvarchar) and of the columns its
    /// procedures return (int, float, bit, datetime2, nvarchar).
    /// </summary>
    public class TdsType
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTime2N = 0x2A, NVarChar = 0xE7;

        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS.
        /// </summary>
        public static readonly byte[] Collation = new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public byte code;
        public int maxLen;

        public TdsType(byte code, int maxLen)
        {
            this.code = code;
            this.maxLen = maxLen;
        }

        public static TdsType read(TdsReader r)
        {
            byte code = (byte)r.u8();
            switch (code)
            {
                case IntN:
                case BitN:
                    return new TdsType(code, r.u8());
                case NVarChar:
                    TdsType text = new TdsType(code, r.u16());
                    r.skip(Collation.Length);
                    return text;
                default:
                    // A parameter of any other type throws while the request is parsed, before
                    // rpc's try, so the session closes instead of answering with an error as SQL
                    // Server would.
                    throw new NotSupportedException("TDS parameter type " + code);
            }
        }

        public object readValue(TdsReader r)
        {
            if (code == NVarChar)
            {
                int length = r.u16();
                if (length == 0xFFFF) return DBNull.Value;
                return r.chars(length / 2);
            }
            int n = r.u8();
            if (n == 0) return DBNull.Value;
            if (code == BitN) return r.u8() != 0;
            return (int)r.le(n);
        }

        /// <summary>
        /// The column type for a PostgreSQL column's .NET type: int4, float8, bool, timestamp, else text.
        /// </summary>
        public static TdsType forColumn(Type t)
        {
            if (t == typeof(int)) return new TdsType(IntN, 4);
            if (t == typeof(double)) return new TdsType(FltN, 8);
            if (t == typeof(bool)) return new TdsType(BitN, 1);
            if (t == typeof(DateTime)) return new TdsType(DateTime2N, 7);
            return new TdsType(NVarChar, 8000);
        }

        public void writeInfo(TdsWriter w)
        {
            w.u8(code);
            if (code == NVarChar)
            {
                w.u16(maxLen);
                w.bytes(Collation);
            }
            else
                w.u8(maxLen); // the scale of DateTime2N
        }

        public void writeValue(TdsWriter w, object value)
        {
            if (value == DBNull.Value)
            {
                if (code == NVarChar)
                    w.u16(0xFFFF);
                else
                    w.u8(0);
                return;
            }
            switch (code)
            {
                case IntN:
                    w.u8(4);
                    w.le(Convert.ToInt32(value), 4);
                    break;
                case BitN:
                    w.u8(1);
                    w.u8(Convert.ToBoolean(value) ? 1 : 0);
                    break;
                case FltN:
                    w.u8(8);
                    w.le(BitConverter.DoubleToInt64Bits(Convert.ToDouble(value)), 8);
                    break;
                case DateTime2N:
                    // 100 ns units of the day in 5 bytes, then days since 0001-01-01 in 3.
                    DateTime t = (DateTime)value;
                    w.u8(8);
                    w.le(t.TimeOfDay.Ticks, 5);
                    w.le(t.Ticks / TimeSpan.TicksPerDay, 3);
                    break;
                default:
                    byte[] bytes = Encoding.Unicode.GetBytes(Convert.ToString(value));
                    w.u16(bytes.Length);
                    w.bytes(bytes);
                    break;
            }
        }
    }

    /// <summary>
    /// Reads little-endian TDS values from one request message.
    /// </summary>
    public class TdsReader
    {
        private byte[] buffer;
        private int pos;

        public TdsReader(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public void seek(int offset)
        {
            pos = offset;
        }

        public int remaining()
        {
            return buffer.Length - pos;
        }

        public void skip(int n)
        {
            pos += n;
        }

        /// <summary>
        /// Skips ALL_HEADERS, whose first four bytes give its length.
        /// </summary>
        public void skipHeaders()
        {
            skip((int)le(4) - 4);
        }

        public int u8()
        {
            return buffer[pos++];
        }

        public int u16()
        {
            return (int)le(2);
        }

        public long le(int n)
        {
            long v = 0;
            for (int i = 0; i < n; i++)
            {
                v |= (long)buffer[pos++] << (8 * i);
            }
            return v;
        }

        public string chars(int n)
        {
            string s = Encoding.Unicode.GetString(buffer, pos, n * 2);
            pos += n * 2;
            return s;
        }
    }

    /// <summary>
    /// Builds one reply message out of TDS tokens.
    /// </summary>
    public class TdsWriter
    {
        private MemoryStream ms = new MemoryStream();

        public byte[] toArray()
        {
            return ms.ToArray();
        }

        public void u8(int v)
        {
            ms.WriteByte((byte)v);
        }

        public void u16(int v)
        {
            le(v, 2);
        }

        public void le(long v, int n)
        {
            for (int i = 0; i < n; i++)
            {
                u8((int)(v >> (8 * i)));
            }
        }

        public void bytes(byte[] b)
        {
            ms.Write(b, 0, b.Length);
        }

        public void bVarChar(string s)
        {
            u8(s.Length);
            bytes(Encoding.Unicode.GetBytes(s));
        }

        public void envChange(int type, string newValue, string oldValue)
        {
            u8(Tok.EnvChange);
            u16(3 + newValue.Length * 2 + oldValue.Length * 2);
            u8(type);
            bVarChar(newValue);
            bVarChar(oldValue);
        }

        public void done(byte token, int status, int rowCount, int command)
        {
            u8(token);
            u16(status);
            u16(command);
            le(rowCount, 8);
        }

        /// <summary>
        /// Number, state, class and line are fixed at 50000, 1, 16 and 1, and the server name at
        /// TdsStub. SQL Server sends each error's own values.
        /// </summary>
        public void error(string message, string proc)
        {
            u8(Tok.Error);
            u16(4 + 1 + 1 + 2 + message.Length * 2 + 1 + "TdsStub".Length * 2 + 1 + proc.Length * 2 + 4);
            le(50000, 4);
            u8(1);  // state
            u8(16); // class
            u16(message.Length);
            bytes(Encoding.Unicode.GetBytes(message));
            bVarChar("TdsStub");
            bVarChar(proc);
            le(1, 4); // line
        }

        /// <summary>
        /// The status is always 0, whatever the function returned. SQL Server sends the value of
        /// the procedure's RETURN.
        /// </summary>
        public void returnStatus()
        {
            u8(Tok.ReturnStatus);
            le(0, 4);
        }
    }
}
