// Stand-in for the Panel32 SQL Server (not the real server), for running the program's
// SqlClient code on machines without SQL Server. This file serves one TCP connection:
// PRELOGIN, LOGIN7, SQL batches, sp_executesql RPCs, transaction requests and attention.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;

namespace SqlServerStandIn
{
    class Session
    {
        readonly TcpClient client;
        readonly Options options;
        Executor executor;
        int packetSize = 4096;
        byte[] transaction; // descriptor of the open transaction, null when none
        static long lastTransactionId;

        public Session(TcpClient client, Options options) { this.client = client; this.options = options; }

        public void Run()
        {
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    byte type, status;
                    var message = Tds.ReadMessage(stream, out type, out status);
                    if (message == null) break;
                    // A pooled connection being reused: like SQL Server, drop an open transaction.
                    if ((status & 0x08) != 0 && transaction != null) RollbackOpenTransaction();

                    var w = new TdsWriter();
                    bool keepOpen = true;
                    try { keepOpen = Handle(type, message, w); }
                    catch (Exception ex)
                    {
                        // A request the stand-in cannot read: report it and keep the connection.
                        w = new TdsWriter();
                        w.Error(50000, 1, 16, Executor.LastLine(ex.Message), options.ServerName);
                        w.Done(type == Tds.Rpc ? 0xFE : 0xFD, TdsWriter.DoneError, 0, 0);
                    }
                    Tds.WriteMessage(stream, Tds.Reply, w.ToArray(), packetSize);
                    if (type == Tds.Login7 && keepOpen) packetSize = negotiatedPacketSize;
                    if (!keepOpen) break;
                }
            }
            catch (IOException) { }
            catch (Exception ex) { Console.Error.WriteLine("connection error: " + ex); }
            finally
            {
                if (executor != null) executor.Dispose();
                client.Close();
            }
        }

        /// <summary>Answers one request into w; false when the connection is to be closed.</summary>
        bool Handle(byte type, byte[] message, TdsWriter w)
        {
            switch (type)
            {
                case Tds.PreLogin: PreLogin(w); return true;
                case Tds.Login7: return Login(message, w);
                // Requests are answered one at a time, so an attention is read only after the
                // previous reply is sent; SQL Server would cancel the request still in progress.
                case Tds.Attention: w.Done(0xFD, TdsWriter.DoneAttn, 0, 0); return true;
            }
            if (executor == null) throw new InvalidDataException("request before LOGIN7");
            switch (type)
            {
                case Tds.SqlBatch: Batch(message, w); break;
                case Tds.Rpc: Rpc(message, w); break;
                case Tds.TransactionManager: TransactionRequest(message, w); break;
                default:
                    w.Error(50000, 1, 16, "The stand-in does not handle TDS packet type " + type + ".", options.ServerName);
                    w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                    break;
            }
            return true;
        }

        void PreLogin(TdsWriter w)
        {
            // Options: VERSION, ENCRYPTION, INSTOPT, THREADID, MARS; then the data.
            byte[][] data =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, // 15.0.2000, sub-build 0
                new byte[] { 0x02 },                    // ENCRYPT_NOT_SUP: no TLS at all
                new byte[] { 0x00 },                    // instance name accepted
                new byte[] { 0, 0, 0, 0 },              // thread id
                new byte[] { 0x00 },                    // MARS off
            };
            int offset = data.Length * 5 + 1;
            for (int i = 0; i < data.Length; i++)
            {
                w.Byte(i);
                w.Byte(offset >> 8); w.Byte(offset);
                w.Byte(data[i].Length >> 8); w.Byte(data[i].Length);
                offset += data[i].Length;
            }
            w.Byte(0xFF);
            foreach (var d in data) w.Bytes(d);
        }

        int negotiatedPacketSize = 4096;

        static string LoginString(byte[] m, int at)
        {
            int offset = m[at] | (m[at + 1] << 8), length = m[at + 2] | (m[at + 3] << 8);
            return System.Text.Encoding.Unicode.GetString(m, offset, length * 2);
        }

        bool Login(byte[] m, TdsWriter w)
        {
            int requested = BitConverter.ToInt32(m, 8);
            string user = LoginString(m, 40);
            int pwOffset = m[44] | (m[45] << 8), pwLength = (m[46] | (m[47] << 8)) * 2;
            var pw = new byte[pwLength];
            for (int i = 0; i < pwLength; i++)
            {
                int b = m[pwOffset + i] ^ 0xA5;
                pw[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string password = System.Text.Encoding.Unicode.GetString(pw);
            string database = LoginString(m, 68);

            // Only the login sa with the configured password is accepted, whereas SQL Server
            // checks any login it has defined.
            if (!string.Equals(user, "sa", StringComparison.OrdinalIgnoreCase) || password != options.Password)
            {
                w.Error(18456, 1, 14, "Login failed for user '" + user + "'.", options.ServerName);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return false;
            }
            // Only the one configured database can be opened, whereas SQL Server opens any
            // database the login may use.
            if (database.Length > 0 && !string.Equals(database, options.Database, StringComparison.OrdinalIgnoreCase))
            {
                w.Error(4060, 1, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.", options.ServerName);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return false;
            }

            executor = new Executor(options);
            negotiatedPacketSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, options.Database, "master");
            w.EnvChangeBytes(7, Tds.Collation, new byte[0]);
            // The TDS version the client asks for in LOGIN7 is never read: LOGINACK always claims
            // TDS 7.4, whereas SQL Server answers with a version both sides support.
            w.LoginAck("Microsoft SQL Server");
            w.EnvChange(4, negotiatedPacketSize.ToString(), "4096");
            w.Done(0xFD, 0, 0, 0);
            return true;
        }

        void Batch(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m);
            r.SkipAllHeaders();
            string sql = r.Unicode((r.Length - r.Pos) / 2);
            executor.Execute(sql, new List<KeyValuePair<string, object>>(), w, false);
        }

        void Rpc(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m);
            r.SkipAllHeaders();
            int nameLength = r.UShort();
            // Of the well-known procedure ids only 10 (sp_executesql) is recognised. SQL Server
            // also runs the others, such as sp_prepare and sp_execute; here they become "#proc"
            // and get error 2812.
            string proc = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "#proc") : r.Unicode(nameLength);
            r.UShort(); // option flags
            var names = new List<string>();
            var statuses = new List<byte>();
            var values = new List<object>();
            // Reading stops at the first batch separator, so only the first RPC of a message runs,
            // whereas SQL Server executes each RPC in the batch.
            while (r.Pos < r.Length && m[r.Pos] != 0x80 && m[r.Pos] != 0xFF)
            {
                names.Add(r.BVarchar());
                statuses.Add(r.Byte());
                values.Add(Tds.ReadValue(r));
            }

            string failure = null;
            int number = 0;
            if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && !proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                number = 2812; failure = "Could not find stored procedure '" + proc + "'.";
            }
            else if (values.Count == 0 || !(values[0] is string))
            {
                number = 8144; failure = "Procedure or function sp_executesql has too many arguments specified.";
            }
            string sql = values.Count > 0 ? values[0] as string : null;
            string declarations = values.Count > 1 ? values[1] as string ?? "" : "";
            var parameters = new List<KeyValuePair<string, object>>();
            for (int i = 2; failure == null && i < values.Count; i++)
            {
                // fDefaultValue: the client had Value == null, which means "not supplied".
                if ((statuses[i] & 0x02) != 0)
                {
                    number = 8178;
                    failure = "The parameterized query '(" + declarations + ")" + sql + "' expects the parameter '" + names[i] + "', which was not supplied.";
                }
                parameters.Add(new KeyValuePair<string, object>(names[i], values[i]));
            }
            if (failure != null)
            {
                w.Error(number, 1, 16, failure, options.ServerName);
                w.Done(0xFE, TdsWriter.DoneError, 0, 0);
                return;
            }
            executor.Execute(sql, parameters, w, true);
        }

        void TransactionRequest(byte[] m, TdsWriter w)
        {
            var r = new TdsReader(m);
            r.SkipAllHeaders();
            // The isolation level and transaction name that follow the request type are not read.
            // Every transaction is SQLite's BEGIN IMMEDIATE, unlike SQL Server, which applies the
            // requested level.
            int request = r.UShort();
            try
            {
                switch (request)
                {
                    case 5: // TM_BEGIN_XACT
                        if (transaction != null) throw new InvalidOperationException("The stand-in does not support nested transactions.");
                        executor.Run("BEGIN IMMEDIATE");
                        transaction = BitConverter.GetBytes(System.Threading.Interlocked.Increment(ref lastTransactionId));
                        w.EnvChangeBytes(8, transaction, new byte[0]);
                        break;
                    case 7: // TM_COMMIT_XACT
                    case 8: // TM_ROLLBACK_XACT
                        if (transaction == null)
                        {
                            w.Error(request == 7 ? 3902 : 3903, 1, 16, "The " + (request == 7 ? "COMMIT" : "ROLLBACK")
                                + " TRANSACTION request has no corresponding BEGIN TRANSACTION.", options.ServerName);
                            w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                            return;
                        }
                        var old = transaction;
                        if (request == 7) executor.Run("COMMIT");
                        else RollbackOpenTransaction(); // also fine if SQLite already rolled back
                        w.EnvChangeBytes(request == 7 ? 9 : 10, new byte[0], old);
                        transaction = null;
                        break;
                    default:
                        throw new NotSupportedException("transaction manager request " + request + " is not supported by the stand-in");
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex)
            {
                w.Error(50000, 1, 16, Executor.LastLine(ex.Message), options.ServerName);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
            }
        }

        void RollbackOpenTransaction()
        {
            try { executor.Run("ROLLBACK"); } catch (SQLiteException) { }
            transaction = null;
        }
    }
}
