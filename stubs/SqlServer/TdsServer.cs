// Stand-in for a SQL Server: a small program listening on 127.0.0.1 that speaks as much of the TDS
// protocol as Mono's System.Data.SqlClient uses (pre-login without encryption, login with the one user
// and password it was started with, SQL batches, sp_executesql calls with parameters, result sets,
// row counts and errors) and hands every statement on to SQLite (Mono.Data.Sqlite), one database file
// per catalog, after rewriting only the T-SQL forms that SQLSEVER.cs sends.
// Run by hand: mono SqlServer.exe <port> <user> <password> [folder]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Each accepted connection runs on its own thread and, after a successful login, holds its own
    /// SQLite connection to the catalog's file. Requests are read as whole TDS messages. Each reply
    /// is built as one token stream and sent split into packets. A failed login ends the
    /// connection. SQL batches and sp_executesql calls both end in Execute, which rewrites the
    /// statement, runs it, and writes result sets, a row count or an error.
    /// </summary>
    public class TdsServer
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener listener;
        private readonly string user;
        private readonly string password;
        private readonly string folder;

        public TdsServer(int port, string user, string password, string folder)
        {
            this.user = user;
            this.password = password;
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            SqliteConnection database = null;
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        Tokens reply = new Tokens();
                        if (type == 0x12)
                            reply.Bytes(PreLogin());
                        else if (type == 0x10)
                            database = Login(message, reply);
                        else if (type == 0x01)
                            Execute(database, Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), new Dictionary<string, object>(), reply, false);
                        else if (type == 0x03)
                            Rpc(database, message, reply);
                        else
                            reply.Done(0xFD, type == 0x06 ? 0x20 : 0, 0, 0);
                        Send(stream, reply.ToArray());
                        if (type == 0x10 && database == null)
                            return;
                    }
                }
            }
            catch (IOException)
            {
                // the client went away
            }
            finally
            {
                database?.Dispose();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                    throw new IOException("connection closed");
                done += read;
            }
            return buffer;
        }

        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream data = new MemoryStream();
            type = 0;
            message = null;
            byte status = 0;
            while ((status & 0x01) == 0)
            {
                byte[] header;
                try
                {
                    header = ReadExactly(stream, 8);
                }
                catch (IOException)
                {
                    return false;
                }
                type = header[0];
                status = header[1];
                byte[] payload = ReadExactly(stream, (header[2] << 8 | header[3]) - 8);
                data.Write(payload, 0, payload.Length);
            }
            message = data.ToArray();
            return true;
        }

        private static void Send(Stream stream, byte[] data)
        {
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length == data.Length;
                // Every reply carries the same session id in its header, whereas SQL Server gives
                // each connection its own.
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0x00, 0x35, packetId++, 0x00 };
                stream.Write(header, 0, header.Length);
                stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
        }

        // VERSION, ENCRYPTION (not supported: no TLS at all), INSTOPT, MARS (off).
        private static byte[] PreLogin()
        {
            return new byte[]
            {
                0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
                16, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00,
            };
        }

        private SqliteConnection Login(byte[] message, Tokens reply)
        {
            Func<int, string> text = at => Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
            byte[] secret = message.Skip(BitConverter.ToUInt16(message, 44)).Take(BitConverter.ToUInt16(message, 46) * 2)
                .Select(b => (byte)((b ^ 0xA5) << 4 & 0xF0 | (b ^ 0xA5) >> 4)).ToArray();
            string login = text(40);
            string catalog = text(68);
            if (login != user || Encoding.Unicode.GetString(secret) != password)
            {
                reply.Error(18456, 14, string.Format("Login failed for user '{0}'.", login));
                reply.Done(0xFD, 0x02, 0, 0);
                return null;
            }
            catalog = catalog == "" ? "master" : catalog;
            // An empty catalog means master rather than the login's default database, and a
            // catalog that does not exist gets a new empty file, where SQL Server would refuse the
            // login.
            SqliteConnection database = new SqliteConnection("Data Source=" + Path.Combine(folder, catalog + ".db"));
            database.Open();
            reply.EnvChange(1, catalog, "master");
            reply.Bytes(0xE3, 8, 0, 7, 5).Bytes(Collation).Bytes(0);
            reply.LoginAck();
            // Always reports 4096 as the packet size, whatever size the client asked for in its
            // login.
            reply.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            reply.Done(0xFD, 0, 0, 0);
            return database;
        }

        // sp_executesql: the statement, its declarations, then the named parameters.
        private static void Rpc(SqliteConnection database, byte[] message, Tokens reply)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            reader.BaseStream.Position = BitConverter.ToInt32(message, 0);
            ushort nameLength = reader.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? reader.ReadUInt16().ToString() : new string(reader.ReadChars(nameLength));
            reader.ReadUInt16();
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (reader.BaseStream.Position < message.Length)
            {
                string name = new string(reader.ReadChars(reader.ReadByte()));
                reader.ReadByte();
                parameters.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
            }
            // Only sp_executesql, by name or by its well-known procedure id 10, can be called; SQL
            // Server would run any stored procedure.
            if ((procedure != "10" && !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) || parameters.Count == 0)
            {
                reply.Error(2812, 16, "Could not find stored procedure '" + procedure + "'.");
                reply.Done(0xFE, 0x02, 0, 0);
                return;
            }
            // The second parameter, the declaration list, is skipped. Each parameter reaches
            // SQLite as the .NET value that ReadValue gave, so its declared T-SQL type has no
            // effect.
            Execute(database, (string)parameters[0].Value, parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value), reply, true);
        }

        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            MemoryStream data = new MemoryStream();
            for (int chunk = reader.ReadInt32(); chunk != 0; chunk = reader.ReadInt32())
                data.Write(reader.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }

        /// <summary>
        /// Parameters of other types, such as datetime or decimal, are not read here, unlike in SQL
        /// Server.
        /// </summary>
        private static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            switch (type)
            {
                case 0x30: return (long)reader.ReadByte();
                case 0x32: return (long)reader.ReadByte();
                case 0x34: return (long)reader.ReadInt16();
                case 0x38: return (long)reader.ReadInt32();
                case 0x7F: return reader.ReadInt64();
                case 0x3B: return (double)reader.ReadSingle();
                case 0x3E: return reader.ReadDouble();
                case 0x26:
                case 0x68:
                case 0x6D:
                    reader.ReadByte();
                    int length = reader.ReadByte();
                    if (length == 0)
                        return null;
                    if (type == 0x6D)
                        return length == 4 ? reader.ReadSingle() : reader.ReadDouble();
                    return length == 1 ? reader.ReadByte() : length == 2 ? reader.ReadInt16() : length == 4 ? reader.ReadInt32() : reader.ReadInt64();
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    ushort maximum = reader.ReadUInt16();
                    bool binary = type == 0xA5 || type == 0xAD;
                    if (!binary)
                        reader.ReadBytes(5);
                    byte[] bytes;
                    if (maximum == 0xFFFF)
                        bytes = ReadPlp(reader);
                    else
                    {
                        ushort size = reader.ReadUInt16();
                        bytes = size == 0xFFFF ? null : reader.ReadBytes(size);
                    }
                    return bytes == null ? null : binary ? bytes : (object)(type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8).GetString(bytes);
                case 0x63:
                case 0x23:
                    reader.ReadInt32();
                    reader.ReadBytes(5);
                    int textLength = reader.ReadInt32();
                    return textLength < 0 ? null : (type == 0x63 ? Encoding.Unicode : Encoding.UTF8).GetString(reader.ReadBytes(textLength));
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        // Only the T-SQL forms that SQLSEVER.cs sends.
        private static string Rewrite(string sql)
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            sql = Regex.Replace(sql, @"^\s*IF\s+OBJECT_ID\s*\(\s*(@\w+)\s*,\s*'u'\s*\)\s+IS\s+NULL\s+SELECT\s+0\s+ELSE\s+SELECT\s+1\s*$",
                "SELECT CASE WHEN EXISTS (SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = $1) THEN 1 ELSE 0 END", options);
            sql = Regex.Replace(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s*\*\s*FROM\s+(.*?)\s*$", "SELECT * FROM $2 LIMIT $1", options);
            sql = Regex.Replace(sql, @"^\s*SELECT\s+TABLE_NAME\s+as\s+(\w+)\s+from\s+information_schema\.TABLES\s+where\s+table_name\s+like\s",
                "SELECT name AS $1 FROM sqlite_master WHERE type = 'table' AND name LIKE ", options);
            // SQL Server names an index within its table, SQLite within the whole database.
            sql = Regex.Replace(sql, @"^\s*CREATE\s+INDEX\s+(\w+)\s+ON\s+(\w+)\s*\(", "CREATE INDEX \"$1_$2\" ON \"$2\"(", options);
            sql = Regex.Replace(sql, @"^\s*(INSERT\s+INTO\s+\w+\s*\([^)]*\))\s*\(\s*(SELECT\s.*?)\)\s*$", "$1 $2", options);
            return sql;
        }

        private static void Execute(SqliteConnection database, string sql, Dictionary<string, object> parameters, Tokens reply, bool inProcedure)
        {
            byte done = inProcedure ? (byte)0xFF : (byte)0xFD;
            sql = Rewrite(sql);
            // SQL Server counts rows only for INSERT, UPDATE and DELETE (ExecuteNonQuery gives -1 otherwise).
            bool counted = Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
            try
            {
                using (SqliteCommand command = new SqliteCommand(sql, database))
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        bool results = false;
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                reply.Done(done, 0x11, 0xC1, reply.Result(reader));
                                results = true;
                            }
                        }
                        while (reader.NextResult());
                        if (!results && counted)
                            reply.Done(done, 0x11, 0, reader.RecordsAffected);
                    }
                }
            }
            catch (SqliteException e)
            {
                // Every SQLite failure is reported as error 50000 with severity 16 and SQLite's
                // message, not SQL Server's own error numbers.
                reply.Error(50000, 16, e.Message);
                reply.Done(inProcedure ? (byte)0xFE : done, 0x02, 0, 0);
                return;
            }
            if (inProcedure)
                reply.Bytes(0x79, 0, 0, 0, 0).Done(0xFE, 0, 0, 0);
            else
                reply.Done(0xFD, 0, 0, 0);
        }

        // The token stream of one reply.
        private class Tokens
        {
            private readonly MemoryStream data = new MemoryStream();
            private readonly BinaryWriter writer;

            public Tokens()
            {
                writer = new BinaryWriter(data, Encoding.Unicode);
            }

            public byte[] ToArray()
            {
                writer.Flush();
                return data.ToArray();
            }

            public Tokens Bytes(params byte[] bytes)
            {
                writer.Write(bytes);
                return this;
            }

            private static byte[] BVarChar(string text)
            {
                return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
            }

            private void Token(byte token, byte[] body)
            {
                writer.Write(token);
                writer.Write((ushort)body.Length);
                writer.Write(body);
            }

            public void EnvChange(byte type, string newValue, string oldValue)
            {
                Token(0xE3, new[] { type }.Concat(BVarChar(newValue)).Concat(BVarChar(oldValue)).ToArray());
            }

            public void LoginAck()
            {
                Token(0xAD, new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }.Concat(BVarChar("Microsoft SQL Server")).Concat(new byte[] { 16, 0, 0x07, 0xD0 }).ToArray());
            }

            public void Error(int number, byte severity, string message)
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter bodyWriter = new BinaryWriter(body, Encoding.Unicode);
                bodyWriter.Write(number);
                bodyWriter.Write((byte)1);
                bodyWriter.Write(severity);
                bodyWriter.Write((ushort)message.Length);
                bodyWriter.Write(Encoding.Unicode.GetBytes(message));
                bodyWriter.Write(BVarChar("SQLSERVER"));
                bodyWriter.Write((byte)0);
                bodyWriter.Write(1);
                bodyWriter.Flush();
                Token(0xAA, body.ToArray());
            }

            public Tokens Done(byte token, int status, int command, long rows)
            {
                writer.Write(token);
                writer.Write((ushort)status);
                writer.Write((ushort)command);
                writer.Write(rows);
                return this;
            }

            private void Plp(byte[] bytes)
            {
                if (bytes == null)
                {
                    writer.Write(ulong.MaxValue);
                    return;
                }
                writer.Write((ulong)bytes.Length);
                if (bytes.Length > 0)
                {
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                }
                writer.Write(0);
            }

            // COLMETADATA and ROWs: integers as bigint, reals as float, text as nvarchar(max), blobs as varbinary(max).
            public long Result(SqliteDataReader reader)
            {
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                char[] kinds = new char[reader.FieldCount];
                writer.Write((byte)0x81);
                writer.Write((ushort)kinds.Length);
                for (int c = 0; c < kinds.Length; c++)
                {
                    object[] values = rows.Select(r => r[c]).Where(v => v != null && !(v is DBNull)).ToArray();
                    string declared = (reader.GetDataTypeName(c) ?? "").ToUpperInvariant();
                    // The column type comes from the values actually returned: any string,
                    // DateTime or Guid makes text, so a date column comes back as nvarchar rather
                    // than datetime. With no non-null values, the declared SQLite type decides;
                    // for example, INTEGER gives bigint and an empty declared type gives text.
                    kinds[c] = values.Any(v => v is string || v is DateTime || v is Guid) ? 't'
                        : values.Any(v => v is byte[]) ? 'b'
                        : values.Any(v => v is double || v is float || v is decimal) ? 'r'
                        : values.Length > 0 || declared.Contains("INT") ? 'i'
                        : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? 'r'
                        : 't';
                    writer.Write(0);
                    writer.Write((ushort)0x0001);
                    if (kinds[c] == 'i')
                        writer.Write(new byte[] { 0x26, 8 });
                    else if (kinds[c] == 'r')
                        writer.Write(new byte[] { 0x6D, 8 });
                    else if (kinds[c] == 'b')
                        writer.Write(new byte[] { 0xA5, 0xFF, 0xFF });
                    else
                        writer.Write(new byte[] { 0xE7, 0xFF, 0xFF }.Concat(Collation).ToArray());
                    writer.Write(BVarChar(reader.GetName(c)));
                }
                foreach (object[] row in rows)
                {
                    writer.Write((byte)0xD1);
                    for (int c = 0; c < kinds.Length; c++)
                    {
                        object value = row[c] is DBNull ? null : row[c];
                        if (kinds[c] == 'i' || kinds[c] == 'r')
                        {
                            writer.Write((byte)(value == null ? 0 : 8));
                            if (value != null && kinds[c] == 'i')
                                writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                            else if (value != null)
                                writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                        }
                        else
                            Plp(value == null ? null : kinds[c] == 'b' ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    }
                }
                return rows.Count;
            }
        }

        public static void Main(string[] args)
        {
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? args[3] : "sqlserver-data");
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
