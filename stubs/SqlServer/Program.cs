// A stand-in for Microsoft SQL Server, for the machines where SQL Server can't be had. It listens on 127.0.0.1,
// speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses (prelogin, login, SQL batches, sp_executesql
// calls and local transactions) and hands each statement to a SQLite database file through Microsoft.Data.Sqlite.
// Usage: SqlServer [PORT] [DATABASE_FILE] [SCHEMA_FILE]; the T-SQL schema runs only on a new database file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static SqliteConnection database;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            string file = args.Length > 1 ? args[1] : "persons.db";
            bool isNew = !File.Exists(file);
            database = new SqliteConnection("Data Source=" + file);
            database.Open();
            if (isNew && args.Length > 2)
            {
                using (SqliteCommand cmd = database.CreateCommand())
                {
                    cmd.CommandText = Translate(File.ReadAllText(args[2]));
                    cmd.ExecuteNonQuery();
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + port + ", database " + file);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        //--------------------------------------------------------------------------------------------------
        // One connection: answers each request message until the client hangs up
        //--------------------------------------------------------------------------------------------------
        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        BinaryReader r = new BinaryReader(new MemoryStream(message));
                        if (type == 0x12)
                        {
                            // PRELOGIN: VERSION at offset 11, ENCRYPTION 0x02 (not supported) at offset 17
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                        }
                        else if (type == 0x10)
                        {
                            // The login packet's body is never read and success is always
                            // answered, so any user name and password are accepted; SQL Server
                            // checks the credentials and answers a failed login with an error
                            // token.
                            Login(w);
                        }
                        else if (type == 0x01)
                        {
                            r.ReadBytes(r.ReadInt32() - 4);
                            Execute(Encoding.Unicode.GetString(r.ReadBytes(message.Length)), new Dictionary<string, object>(), w);
                        }
                        else if (type == 0x03)
                        {
                            Rpc(r, w);
                        }
                        else if (type == 0x0E)
                        {
                            r.ReadBytes(r.ReadInt32() - 4);
                            Transaction(r.ReadUInt16(), w);
                        }
                        else
                        {
                            // Any other packet type gets no reply at all, attention signals
                            // included; SQL Server answers an attention with a DONE token that
                            // carries the attention flag.
                            continue;
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("connection closed: " + ex.Message);
                }
                if (Monitor.IsEntered(database))
                {
                    // the client left in the middle of a transaction: roll it back, with no one to tell
                    Transaction(8, new BinaryWriter(Stream.Null));
                }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    return null;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(body);
                message.Write(body);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static void Send(Stream stream, byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + length == payload.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(payload, offset, length);
                offset += length;
            }
            while (offset < payload.Length);
        }

        //--------------------------------------------------------------------------------------------------
        // LOGIN7 is taken as it comes: collation, LOGINACK for TDS 7.4, DONE
        //--------------------------------------------------------------------------------------------------
        private static void Login(BinaryWriter w)
        {
            Token(w, 0xE3, t =>
            {
                t.Write((byte)7);
                t.Write((byte)Collation.Length);
                t.Write(Collation);
                t.Write((byte)0);
            });
            Token(w, 0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(t, "SQL Server stand-in");
                t.Write(new byte[] { 16, 0, 0, 0 });
            });
            Done(w, 0x00, 0);
        }

        //--------------------------------------------------------------------------------------------------
        // Transaction manager request: begin (5), commit (7) or rollback (8). From begin to its end the
        // connection keeps the database to itself
        //--------------------------------------------------------------------------------------------------
        private static void Transaction(ushort request, BinaryWriter w)
        {
            if (request != 5 && request != 7 && request != 8)
            {
                throw new NotSupportedException("transaction request " + request);
            }
            if (request == 5)
            {
                // Beginning a transaction takes the database lock for the rest of the transaction,
                // so every other connection's statements wait until commit or rollback; SQL Server
                // lets concurrent transactions run and locks only what each one touches.
                Monitor.Enter(database);
            }
            byte[] descriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 };
            Token(w, 0xE3, t =>
            {
                // ENVCHANGE 8, 9 or 10: the new descriptor on begin, the old one on commit and rollback
                t.Write((byte)(request == 5 ? 8 : request + 2));
                t.Write(request == 5 ? descriptor : new byte[] { 0 });
                t.Write(request == 5 ? new byte[] { 0 } : descriptor);
            });
            Execute(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", new Dictionary<string, object>(), w);
            if (request != 5)
            {
                Monitor.Exit(database);
            }
        }

        //--------------------------------------------------------------------------------------------------
        // sp_executesql: @stmt, @params (not needed), then the named values
        //--------------------------------------------------------------------------------------------------
        private static void Rpc(BinaryReader r, BinaryWriter w)
        {
            r.ReadBytes(r.ReadInt32() - 4);
            // Only sp_executesql, sent by its procedure id, is served; any other RPC throws and
            // ends the connection, whereas SQL Server runs any stored procedure it is asked for by
            // name or id.
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
            {
                throw new NotSupportedException("only sp_executesql is served");
            }
            r.ReadUInt16();
            List<object> values = new List<object>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
                r.ReadByte();
                object value = ReadValue(r);
                if (name.Length > 0)
                {
                    parameters[name] = value;
                }
                else
                {
                    values.Add(value);
                }
            }
            Execute((string)values[0], parameters, w);
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0x26 || type == 0x6D)
            {
                r.ReadByte();
                int length = r.ReadByte();
                if (length == 0)
                {
                    return null;
                }
                return type == 0x26 ? r.ReadInt32() : (object)r.ReadDouble();
            }
            if (type != 0xE7)
            {
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
            int max = r.ReadUInt16();
            r.ReadBytes(Collation.Length);
            if (max != 0xFFFF)
            {
                int length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            if (r.ReadUInt64() == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream text = new MemoryStream();
            for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32())
            {
                text.Write(r.ReadBytes(chunk));
            }
            return Encoding.Unicode.GetString(text.ToArray());
        }

        //--------------------------------------------------------------------------------------------------
        // Runs the statements on SQLite and writes their results, or the error, as TDS tokens
        //--------------------------------------------------------------------------------------------------
        private static void Execute(string sql, Dictionary<string, object> parameters, BinaryWriter w)
        {
            lock (database)
            {
                try
                {
                    using (SqliteCommand cmd = database.CreateCommand())
                    {
                        cmd.CommandText = Translate(sql);
                        foreach (KeyValuePair<string, object> p in parameters)
                        {
                            cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                        }
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                {
                                    WriteRows(reader, w);
                                }
                            }
                            while (reader.NextResult());
                            Done(w, 0x10, Math.Max(reader.RecordsAffected, 0));
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    // Only the two SQLite codes checked here get a distinct error number and
                    // class; every other failure is reported as number 50000 with SQLite's message
                    // text, whereas SQL Server gives each error its own number.
                    bool unique = ex.SqliteExtendedErrorCode == 2067 || ex.SqliteExtendedErrorCode == 1555;
                    Token(w, 0xAA, t =>
                    {
                        t.Write(unique ? 2627 : 50000);
                        t.Write((byte)1);
                        t.Write((byte)(unique ? 14 : 16));
                        t.Write((ushort)ex.Message.Length);
                        t.Write(Encoding.Unicode.GetBytes(ex.Message));
                        BVarChar(t, "stand-in");
                        BVarChar(t, "");
                        t.Write(1);
                    });
                    Done(w, 0x02, 0);
                }
            }
        }

        // T-SQL that SQLite lacks: "output INSERTED.col" becomes "RETURNING col", "INT IDENTITY(1,1)" a rowid column
        private static string Translate(string sql)
        {
            string returning = null;
            // Only these two T-SQL forms are rewritten, so any other T-SQL construct reaches
            // SQLite unchanged and fails unless SQLite happens to accept it, unlike SQL Server.
            sql = Regex.Replace(sql, @"\s+output\s+inserted\.(\w+)", m =>
            {
                returning = m.Groups[1].Value;
                return " ";
            }, RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            return returning == null ? sql : sql.TrimEnd(' ', ';') + " RETURNING " + returning;
        }

        private static void WriteRows(SqliteDataReader reader, BinaryWriter w)
        {
            char[] kinds = new char[reader.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                // Each column is described as int, float or NVARCHAR(MAX) from its declared SQLite
                // type name alone, so dates, decimals, bits and fixed-length text all arrive as
                // one of these three; SQL Server reports each column's real type.
                kinds[i] = declared.Contains("INT") ? 'i' : Regex.IsMatch(declared, "REAL|FLOA|DOUB") ? 'f' : 's';
                w.Write(0);
                w.Write((ushort)0x0001);
                if (kinds[i] == 's')
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                else
                {
                    w.Write(new byte[] { (byte)(kinds[i] == 'i' ? 0x26 : 0x6D), (byte)(kinds[i] == 'i' ? 4 : 8) });
                }
                BVarChar(w, reader.GetName(i));
            }

            int rows = 0;
            while (reader.Read())
            {
                rows++;
                w.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    bool isNull = reader.IsDBNull(i);
                    if (isNull && kinds[i] == 's')
                    {
                        w.Write(ulong.MaxValue);
                    }
                    else if (isNull)
                    {
                        w.Write((byte)0);
                    }
                    else if (kinds[i] == 's')
                    {
                        // NVARCHAR(MAX) as PLP: total length, one chunk, terminator
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                        w.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            w.Write(text.Length);
                            w.Write(text);
                        }
                        w.Write(0);
                    }
                    else if (kinds[i] == 'i')
                    {
                        w.Write((byte)4);
                        w.Write(reader.GetInt32(i));
                    }
                    else
                    {
                        w.Write((byte)8);
                        w.Write(reader.GetDouble(i));
                    }
                }
            }
            Done(w, 0x11, rows);
        }

        private static void Done(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        // A token with a 2-byte length before its body
        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream data = new MemoryStream();
            body(new BinaryWriter(data));
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data.ToArray());
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
