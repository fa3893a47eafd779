// Stand-in for SQL Server, which can't be had here. It speaks TDS 7.4 to the real System.Data.SqlClient (PRELOGIN
// without encryption, LOGIN7, SQL batches, sp_executesql RPCs, transaction manager requests, connection reset) and
// hands the SQL to SQLite, translating the T-SQL forms that the project and EF6 send. Result column types come from
// the declared column types. The data file is created from src/App_Data/tc.sql when it does not exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace Stubs.Servers
{
    public class TdsServer
    {
        private readonly string connectionString;

        public TdsServer(string dbPath, string schemaPath)
        {
            connectionString = "Data Source=" + dbPath + ";Version=3;Default Timeout=10;";
            if (!File.Exists(dbPath))
            {
                using (TdsSession session = new TdsSession(null, connectionString))
                {
                    foreach (string batch in Regex.Split(File.ReadAllText(schemaPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        session.Execute(batch, new Dictionary<string, object>(), false);
                    }
                }
            }
        }

        public void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try
                        {
                            using (TdsSession session = new TdsSession(client.GetStream(), connectionString))
                            {
                                session.Run();
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                        client.Close();
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }

    internal class TdsSession : IDisposable
    {
        /// <summary>
        /// Every packet is at most 4096 bytes and the login reply reports that size, whatever the
        /// client asks for, whereas SQL Server uses the packet size requested in LOGIN7.
        /// </summary>
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static long lastTransactionId;

        private readonly Stream net;
        private readonly SqliteConnection db;
        private readonly MemoryStream output = new MemoryStream();
        private readonly BinaryWriter writer;
        private SqliteTransaction transaction;
        private long transactionId;

        public TdsSession(Stream net, string connectionString)
        {
            this.net = net;
            writer = new BinaryWriter(output, Encoding.Unicode);
            db = new SqliteConnection(connectionString);
            db.Open();
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
                    // A reset only rolls back an open transaction (when bit 0x08 is set) and sends
                    // the acknowledgment; SQL Server also clears the rest of the session state,
                    // such as temporary tables and SET options.
                    if ((status & 0x18) != 0)
                    {
                        if ((status & 0x08) != 0)
                        {
                            EndTransaction(false);
                        }
                        EnvChange(18, new byte[0], new byte[0]);
                    }
                    try
                    {
                        Dispatch(type, reader, message.Length);
                    }
                    catch (Exception ex) when (!(ex is IOException))
                    {
                        output.SetLength(0);
                        Error(ex.Message);
                        Done(0xFD, 0x02, 0, 0);
                    }
                    Send();
                }
            }
            catch (IOException)
            {
            }
        }

        private void Dispatch(byte type, BinaryReader reader, int length)
        {
            switch (type)
            {
                case 0x12:
                    PreLogin();
                    break;
                case 0x10:
                    Login();
                    break;
                case 0x01:
                    SkipHeaders(reader);
                    Execute(Encoding.Unicode.GetString(reader.ReadBytes(length)), new Dictionary<string, object>(), false);
                    break;
                case 0x03:
                    Rpc(reader);
                    break;
                case 0x0E:
                    SkipHeaders(reader);
                    TransactionRequest(reader.ReadUInt16());
                    break;
                // An attention is acknowledged at once and cancels nothing, since the previous
                // batch has already finished; SQL Server stops the running request.
                case 0x06:
                    Done(0xFD, 0x20, 0, 0);
                    break;
            }
        }

        public void Dispose()
        {
            EndTransaction(false);
            db.Dispose();
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFully(header))
                {
                    return null;
                }
                type = header[0];
                status = message.Length == 0 ? header[1] : status;
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                if ((n = net.Read(buffer, read, buffer.Length - read)) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void Send()
        {
            byte[] data = output.ToArray();
            output.SetLength(0);
            for (int offset = 0, packetId = 1; offset < data.Length || offset == 0; packetId++)
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packetId, 0 };
                net.Write(header, 0, 8);
                net.Write(data, offset, length);
                offset += length;
                if (last)
                {
                    break;
                }
            }
            net.Flush();
        }

        private void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS, then the terminator
            writer.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF });
            writer.Write(new byte[] { 13, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
        }

        private void Login()
        {
            // The LOGIN7 packet is never read, so no user or password is checked and the database
            // is always reported as tc; SQL Server authenticates and opens the database named.
            EnvChange(1, Unicode("tc"), Unicode("master"));
            EnvChange(7, Varbyte(Collation), new byte[0]);
            EnvChange(4, Unicode(PacketSize.ToString()), Unicode(PacketSize.ToString()));
            byte[] name = Unicode("Microsoft SQL Server");
            writer.Write((byte)0xAD);
            writer.Write((ushort)(9 + name.Length));
            writer.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
            writer.Write(name);
            writer.Write(new byte[] { 13, 0, 0, 0 });
            Done(0xFD, 0, 0, 0);
        }

        private void TransactionRequest(ushort request)
        {
            // Only begin, commit and rollback are handled, and isolation level and name are
            // ignored; a begin while a transaction is open rolls that one back instead of nesting
            // it as SQL Server does.
            if (request == 5)
            {
                EndTransaction(false);
                transaction = db.BeginTransaction();
                transactionId = Interlocked.Increment(ref lastTransactionId);
                EnvChange(8, Varbyte(BitConverter.GetBytes(transactionId)), new byte[0]);
            }
            else if (request == 7 || request == 8)
            {
                long id = transactionId;
                EndTransaction(request == 7);
                EnvChange((byte)(request == 7 ? 9 : 10), new byte[0], Varbyte(BitConverter.GetBytes(id)));
            }
            else
            {
                Error("Transaction manager request " + request + " is not supported.");
            }
            Done(0xFD, 0, 0, 0);
        }

        private void EndTransaction(bool commit)
        {
            if (transaction != null)
            {
                if (commit)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                transaction = null;
            }
        }

        private void Rpc(BinaryReader reader)
        {
            SkipHeaders(reader);
            ushort nameLength = reader.ReadUInt16();
            string proc = nameLength == 0xFFFF ? "sp_" + reader.ReadUInt16() : Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2));
            reader.ReadUInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }
            // Only sp_executesql, by name or by id 10, can be called; any other procedure,
            // including those SQL Server provides, gets the not-found error.
            if (proc != "sp_10" && proc != "sp_executesql")
            {
                Error("Could not find stored procedure '" + proc + "'.");
                Done(0xFE, 0x02, 0, 0);
                return;
            }
            // The parameter declarations are skipped, so values keep the types they were sent in,
            // and the return status is always 0.
            Execute((string)parameters[0].Value, parameters.Skip(2).ToDictionary(p => p.Key.TrimStart('@'), p => p.Value), true);
            writer.Write((byte)0x79);
            writer.Write(0);
            Done(0xFE, 0, 0, 0);
        }

        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                    reader.ReadByte();
                    byte[] value = reader.ReadBytes(reader.ReadByte());
                    if (value.Length == 0)
                    {
                        return null;
                    }
                    if (type == 0x6D)
                    {
                        return value.Length == 4 ? BitConverter.ToSingle(value, 0) : BitConverter.ToDouble(value, 0);
                    }
                    switch (value.Length)
                    {
                        case 1: return (long)value[0];
                        case 2: return (long)BitConverter.ToInt16(value, 0);
                        case 4: return (long)BitConverter.ToInt32(value, 0);
                        default: return BitConverter.ToInt64(value, 0);
                    }
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                case 0xEF: // NCHAR
                case 0xAF: // CHAR
                    bool max = reader.ReadUInt16() == 0xFFFF;
                    reader.ReadBytes(5);
                    byte[] text = max ? ReadPlp(reader) : ReadBytes(reader, reader.ReadUInt16(), 0xFFFF);
                    return text == null ? null : (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8).GetString(text);
                case 0x63: // NTEXT
                    reader.ReadInt32();
                    reader.ReadBytes(5);
                    byte[] ntext = ReadBytes(reader, reader.ReadInt32(), -1);
                    return ntext == null ? null : Encoding.Unicode.GetString(ntext);
                default:
                    // Other parameter types, such as dates, decimals or binary, are refused here,
                    // while SQL Server accepts them.
                    throw new NotSupportedException("TDS type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static byte[] ReadBytes(BinaryReader reader, int length, int nullLength)
        {
            return length == nullLength ? null : reader.ReadBytes(length);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            for (int chunk; (chunk = reader.ReadInt32()) != 0;)
            {
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            }
            return data.ToArray();
        }

        private static void SkipHeaders(BinaryReader reader)
        {
            reader.ReadBytes(reader.ReadInt32() - 4);
        }

        /// <summary>
        /// Runs each statement of the batch on SQLite and writes its results, row count or error.
        /// </summary>
        public void Execute(string sql, Dictionary<string, object> parameters, bool inProc)
        {
            List<string> statements = Split(sql);
            byte done = (byte)(inProc ? 0xFF : 0xFD);
            for (int i = 0; i < statements.Count; i++)
            {
                ushort more = (ushort)(i < statements.Count - 1 ? 0x01 : 0);
                string statement = Translate(statements[i]);
                try
                {
                    using (SqliteCommand command = new SqliteCommand(statement, db, transaction))
                    {
                        foreach (Match name in Regex.Matches(statement, @"@(\w+)"))
                        {
                            object value;
                            if (parameters.TryGetValue(name.Groups[1].Value, out value) && !command.Parameters.Contains(name.Value))
                            {
                                command.Parameters.AddWithValue(name.Value, value ?? DBNull.Value);
                            }
                        }
                        // Only statements starting with SELECT or WITH send rows; an INSERT with
                        // an OUTPUT clause, for one, gives just a count, unlike SQL Server.
                        if (Regex.IsMatch(statement, @"^\s*(SELECT|WITH)\b", RegexOptions.IgnoreCase))
                        {
                            using (SqliteDataReader reader = command.ExecuteReader())
                            {
                                Done(done, (ushort)(0x10 | more), 0xC1, WriteResults(reader));
                            }
                        }
                        else
                        {
                            Done(done, (ushort)(0x10 | more), 0, Math.Max(command.ExecuteNonQuery(), 0));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (net == null)
                    {
                        throw;
                    }
                    Error(ex.Message);
                    Done(done, 0x02, 0, 0);
                    return;
                }
            }
            if (statements.Count == 0)
            {
                Done(done, 0, 0, 0);
            }
        }

        /// <summary>
        /// Splits a batch at semicolons and at lines that start a new statement, outside quotes and parentheses.
        /// </summary>
        private static List<string> Split(string sql)
        {
            List<string> statements = new List<string>();
            int depth = 0, start = 0;
            char quote = '\0';
            for (int i = 0; i <= sql.Length; i++)
            {
                char c = i < sql.Length ? sql[i] : ';';
                if (quote != '\0')
                {
                    quote = c == quote ? '\0' : quote;
                }
                else if (c == '\'' || c == '[' || c == '"')
                {
                    quote = c == '[' ? ']' : c;
                }
                else if (c == '(' || c == ')')
                {
                    depth += c == '(' ? 1 : -1;
                }
                else if (depth == 0 && (c == ';' || (c == '\n' && Regex.IsMatch(sql.Substring(i + 1), @"^\s*(SELECT|INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase))))
                {
                    string statement = sql.Substring(start, i - start).Trim();
                    // SET statements are dropped without running, whereas SQL Server applies them
                    // to the session.
                    if (statement != "" && !Regex.IsMatch(statement, @"^SET\s", RegexOptions.IgnoreCase))
                    {
                        statements.Add(statement);
                    }
                    start = i + 1;
                }
            }
            return statements;
        }

        /// <summary>
        /// Turns the T-SQL forms that reach the server into SQLite's.
        /// </summary>
        private static string Translate(string sql)
        {
            RegexOptions ignoreCase = RegexOptions.IgnoreCase;
            sql = Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", ignoreCase);
            sql = Regex.Replace(sql, @"\bN'", "'");
            sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", ignoreCase);
            sql = Regex.Replace(sql, @"\bscope_identity\(\)", "last_insert_rowid()", ignoreCase);
            sql = Regex.Replace(sql, @"\bserverproperty\('EngineEdition'\)", "3", ignoreCase);
            sql = Regex.Replace(sql, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", ignoreCase);
            sql = Regex.Replace(sql, @"^DELETE\s+(?!FROM\b)", "DELETE FROM ", ignoreCase);
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", ignoreCase);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", ignoreCase);
            Match top = Regex.Match(sql, @"^SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", ignoreCase);
            return top.Success ? "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value : sql;
        }

        /// <summary>
        /// Writes COLMETADATA and the rows; returns the row count.
        /// </summary>
        private long WriteResults(SqliteDataReader reader)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            char[] types = new char[reader.FieldCount];
            writer.Write((byte)0x81);
            writer.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string declared = (reader.GetDataTypeName(i) ?? "").ToUpper();
                List<object> values = rows.Select(r => r[i]).Where(v => v != null && v != DBNull.Value).ToList();
                // Columns declared as anything but integer, bit or floating point, such as dates
                // or decimals, go out as nvarchar(max) text rather than as their SQL Server type.
                types[i] = declared.Contains("BIGINT") ? 'l'
                    : declared.Contains("INT") || declared == "" && values.Count > 0 && values.All(v => v is long || v is int) ? (values.Any(v => Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue) ? 'l' : 'i')
                    : declared.Contains("BIT") ? 'b'
                    : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") || declared == "" && values.Count > 0 && values.All(v => v is double) ? 'f'
                    : 's';
                writer.Write(0);
                writer.Write((ushort)0x0001);
                switch (types[i])
                {
                    case 'l': writer.Write(new byte[] { 0x26, 8 }); break;
                    case 'i': writer.Write(new byte[] { 0x26, 4 }); break;
                    case 'b': writer.Write(new byte[] { 0x68, 1 }); break;
                    case 'f': writer.Write(new byte[] { 0x6D, 8 }); break;
                    default: writer.Write(new byte[] { 0xE7, 0xFF, 0xFF }); writer.Write(Collation); break;
                }
                byte[] name = Unicode(reader.GetName(i));
                writer.Write(name);
            }
            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object value = row[i] == DBNull.Value ? null : row[i];
                    switch (types[i])
                    {
                        case 'l': writer.Write((byte)(value == null ? 0 : 8)); if (value != null) writer.Write(Convert.ToInt64(value)); break;
                        case 'i': writer.Write((byte)(value == null ? 0 : 4)); if (value != null) writer.Write(Convert.ToInt32(value)); break;
                        case 'b': writer.Write((byte)(value == null ? 0 : 1)); if (value != null) writer.Write(Convert.ToBoolean(value)); break;
                        case 'f': writer.Write((byte)(value == null ? 0 : 8)); if (value != null) writer.Write(Convert.ToDouble(value)); break;
                        default:
                            if (value == null)
                            {
                                writer.Write(ulong.MaxValue);
                                break;
                            }
                            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                            writer.Write((ulong)text.Length);
                            if (text.Length > 0)
                            {
                                writer.Write(text.Length);
                                writer.Write(text);
                            }
                            writer.Write(0);
                            break;
                    }
                }
            }
            return rows.Count;
        }

        private void Error(string message)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + text.Length + 1 + 1 + 4));
            writer.Write(50000);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)message.Length);
            writer.Write(text);
            writer.Write((ushort)0);
            writer.Write(1);
        }

        private void Done(byte token, ushort status, ushort command, long count)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write(command);
            writer.Write(count);
        }

        private void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            byte[] newPart = newValue.Length == 0 ? new byte[] { 0 } : newValue;
            byte[] oldPart = oldValue.Length == 0 ? new byte[] { 0 } : oldValue;
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + newPart.Length + oldPart.Length));
            writer.Write(type);
            writer.Write(newPart);
            writer.Write(oldPart);
        }

        /// <summary>
        /// B_VARCHAR: a length in characters, then UTF-16.
        /// </summary>
        private static byte[] Unicode(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }

        private static byte[] Varbyte(byte[] data)
        {
            return new[] { (byte)data.Length }.Concat(data).ToArray();
        }
    }
}
