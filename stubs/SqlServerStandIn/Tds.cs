// Stand-in for the Panel32 SQL Server (not the real server), for running the program's
// SqlClient code on machines without SQL Server. This file holds the TDS wire format:
// packets, reading request fields and parameter values, and writing response tokens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    static class Tds
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06,
            TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;

        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, CI/AS flags, sort id 52.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);

        /// <summary>Reads one message (packets up to the one with EOM). Null at end of stream.</summary>
        public static byte[] ReadMessage(Stream s, out byte type, out byte status)
        {
            type = 0; status = 0;
            var body = new MemoryStream();
            var header = new byte[8];
            bool first = true;
            while (true)
            {
                if (!ReadExact(s, header, 8)) return null;
                int length = (header[2] << 8) | header[3];
                if (length < 8) throw new InvalidDataException("bad TDS packet length " + length);
                var data = new byte[length - 8];
                if (!ReadExact(s, data, data.Length)) return null;
                if (first) { type = header[0]; status = header[1]; first = false; }
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        static bool ReadExact(Stream s, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        /// <summary>Sends a message split into packets of at most packetSize bytes (header included).</summary>
        public static void WriteMessage(Stream s, byte type, byte[] payload, int packetSize)
        {
            int max = packetSize - 8, offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(max, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                var packet = new byte[n + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Every connection gets the same SPID, unlike SQL Server, which gives each session
                // its own.
                packet[5] = 51; // SPID (low byte)
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, n);
                s.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < payload.Length);
            s.Flush();
        }

        /// <summary>Reads a parameter's TYPE_INFO and value; returns DBNull.Value for a typed NULL.</summary>
        public static object ReadValue(TdsReader r)
        {
            byte type = r.Byte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6E: // MONEYN
                case 0x6F: // DATETIMN
                case 0x24: // GUID
                    {
                        r.Byte(); // max length
                        int n = r.Byte();
                        if (n == 0) return DBNull.Value;
                        var b = r.Bytes(n);
                        switch (type)
                        {
                            case 0x26:
                                return n == 1 ? (object)(long)b[0] : n == 2 ? BitConverter.ToInt16(b, 0)
                                     : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                            case 0x68: return b[0] != 0;
                            case 0x6D: return n == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                            case 0x6E:
                                long money = n == 4 ? BitConverter.ToInt32(b, 0)
                                    : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
                                return money / 10000m;
                            case 0x6F:
                                if (n == 4) return Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                                long ms = (long)(BitConverter.ToUInt32(b, 4) / 0.3 + 0.5);
                                return Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(ms);
                            default: return new Guid(b);
                        }
                    }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        r.Byte(); r.Byte(); // max length, precision
                        byte scale = r.Byte();
                        int n = r.Byte();
                        if (n == 0) return DBNull.Value;
                        bool positive = r.Byte() == 1;
                        var mag = new byte[16];
                        Buffer.BlockCopy(r.Bytes(n - 1), 0, mag, 0, n - 1);
                        // Only 96 bits of magnitude fit, and the .NET decimal constructor allows
                        // scales only up to 28. Some decimal(38) values that SQL Server accepts
                        // are therefore rejected here.
                        if (BitConverter.ToInt32(mag, 12) != 0) throw new OverflowException("decimal parameter too large");
                        return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, scale);
                    }
                case 0x28: // DATEN
                    {
                        int n = r.Byte();
                        if (n == 0) return DBNull.Value;
                        return DateTime.MinValue.AddDays(r.UInt24());
                    }
                case 0x2A: // DATETIME2N
                    {
                        byte scale = r.Byte();
                        int n = r.Byte();
                        if (n == 0) return DBNull.Value;
                        long units = 0;
                        var tb = r.Bytes(n - 3);
                        for (int i = tb.Length - 1; i >= 0; i--) units = (units << 8) | tb[i];
                        for (int i = scale; i < 7; i++) units *= 10;
                        return DateTime.MinValue.AddDays(r.UInt24()).AddTicks(units);
                    }
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                case 0xEF: // NCHAR
                case 0xAF: // CHAR
                case 0xA5: // VARBINARY
                case 0xAD: // BINARY
                    {
                        int max = r.UShort();
                        bool isChar = type != 0xA5 && type != 0xAD;
                        if (isChar) r.Bytes(5); // collation
                        byte[] data;
                        if (max == 0xFFFF) data = r.Plp();
                        else
                        {
                            int n = r.UShort();
                            data = n == 0xFFFF ? null : r.Bytes(n);
                        }
                        if (data == null) return DBNull.Value;
                        if (!isChar) return data;
                        // The collation skipped above is ignored: VARCHAR and CHAR, like TEXT
                        // below, are always decoded as code page 1252. SQL Server uses the code
                        // page of the parameter's collation.
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                    }
                case 0x63: // NTEXT
                case 0x23: // TEXT
                case 0x22: // IMAGE
                    {
                        r.Int(); // max length
                        if (type != 0x22) r.Bytes(5);
                        int n = r.Int();
                        if (n == -1) return DBNull.Value;
                        var data = r.Bytes(n);
                        return type == 0x63 ? Encoding.Unicode.GetString(data) : type == 0x23 ? (object)Encoding.GetEncoding(1252).GetString(data) : data;
                    }
                default:
                    // TIME, DATETIMEOFFSET, XML, SQL_VARIANT, user-defined and table-valued
                    // parameters end up here. The session turns the exception into error 50000,
                    // where SQL Server would accept them.
                    throw new NotSupportedException(string.Format("parameter type 0x{0:X2} is not supported by the stand-in", type));
            }
        }
    }

    /// <summary>Little-endian reader over one request message.</summary>
    class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data) { b = data; }
        public int Length { get { return b.Length; } }
        public byte Byte() { return b[Pos++]; }
        public int UShort() { int v = b[Pos] | (b[Pos + 1] << 8); Pos += 2; return v; }
        public int UInt24() { int v = b[Pos] | (b[Pos + 1] << 8) | (b[Pos + 2] << 16); Pos += 3; return v; }
        public int Int() { int v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public ulong ULong() { ulong v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n)
        {
            if (Pos + n > b.Length) throw new InvalidDataException("truncated TDS message");
            var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r;
        }
        public string Unicode(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }
        public string BVarchar() { return Unicode(Byte()); }

        /// <summary>Partially length-prefixed value; null for PLP NULL.</summary>
        public byte[] Plp()
        {
            if (ULong() == 0xFFFFFFFFFFFFFFFF) return null;
            var m = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0) return m.ToArray();
                m.Write(Bytes(chunk), 0, chunk);
            }
        }

        /// <summary>Skips ALL_HEADERS (its first DWORD is its total length).</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(b, Pos);
            if (total >= 4 && Pos + total <= b.Length) Pos += total;
        }
    }

    /// <summary>One result column: its TDS type and how its values are written.</summary>
    class Column
    {
        // i = INTN(4), l = INTN(8), b = BITN, d = DECIMALN, f = FLTN(8), t = DATETIMN(8),
        // g = GUID, s = NVARCHAR(4000), S = NVARCHAR(max)
        public string Name;
        public char Kind;
        public byte Precision = 18, Scale = 4;
    }

    /// <summary>Builds a response message: little-endian values and TDS tokens.</summary>
    class TdsWriter
    {
        readonly MemoryStream m = new MemoryStream();
        public byte[] ToArray() { return m.ToArray(); }
        public void Append(TdsWriter other) { var a = other.ToArray(); m.Write(a, 0, a.Length); }
        public void Byte(int v) { m.WriteByte((byte)v); }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] a) { m.Write(a, 0, a.Length); }
        public void BVarchar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2);
            Byte(type); BVarchar(newValue); BVarchar(oldValue);
        }

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + newValue.Length + 1 + oldValue.Length);
            Byte(type);
            Byte(newValue.Length); Bytes(newValue);
            Byte(oldValue.Length); Bytes(oldValue);
        }

        public void LoginAck(string progName)
        {
            Byte(0xAD);
            UShort(1 + 4 + 1 + progName.Length * 2 + 4);
            Byte(1);                                  // interface: SQL_TSQL
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarchar(progName);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });   // 15.0.2000
        }

        public void Error(int number, int state, int cls, string message, string server)
        {
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number); Byte(state); Byte(cls);
            UsVarchar(message); BVarchar(server); BVarchar("");
            // Always 1, unlike SQL Server, which reports the line of the failing statement within
            // the batch.
            Int(1); // line number
        }

        public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;

        public void Done(int token, int status, int curCmd, long rows)
        {
            Byte(token); UShort(status); UShort(curCmd); Long(rows);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ColMetadata(List<Column> cols)
        {
            Byte(0x81);
            UShort(cols.Count);
            foreach (var c in cols)
            {
                Int(0);        // user type
                // Every column is marked nullable, since Column has no nullability; SQL Server
                // reports each column's real nullability.
                UShort(0x0001); // nullable
                switch (c.Kind)
                {
                    case 'i': Byte(0x26); Byte(4); break;
                    case 'l': Byte(0x26); Byte(8); break;
                    case 'b': Byte(0x68); Byte(1); break;
                    case 'd': Byte(0x6A); Byte(17); Byte(c.Precision); Byte(c.Scale); break;
                    case 'f': Byte(0x6D); Byte(8); break;
                    case 't': Byte(0x6F); Byte(8); break;
                    case 'g': Byte(0x24); Byte(16); break;
                    case 's': Byte(0xE7); UShort(8000); Bytes(Tds.Collation); break;
                    default: Byte(0xE7); UShort(0xFFFF); Bytes(Tds.Collation); break;
                }
                BVarchar(c.Name);
            }
        }

        /// <summary>Writes one ROW token; values are already converted to the columns' .NET types.</summary>
        public void Row(List<Column> cols, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < cols.Count; i++)
            {
                object v = values[i];
                bool isNull = v == null || v is DBNull;
                switch (cols[i].Kind)
                {
                    case 'i': if (isNull) Byte(0); else { Byte(4); Int((int)v); } break;
                    case 'l': if (isNull) Byte(0); else { Byte(8); Long((long)v); } break;
                    case 'b': if (isNull) Byte(0); else { Byte(1); Byte((bool)v ? 1 : 0); } break;
                    case 'f': if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes((double)v)); } break;
                    case 'g': if (isNull) Byte(0); else { Byte(16); Bytes(((Guid)v).ToByteArray()); } break;
                    case 't': if (isNull) Byte(0); else { Byte(8); DateTimeValue((DateTime)v); } break;
                    case 'd': if (isNull) Byte(0); else DecimalValue((decimal)v, cols[i].Scale); break;
                    case 's':
                        if (isNull) UShort(0xFFFF);
                        else { var a = Encoding.Unicode.GetBytes((string)v); UShort(a.Length); Bytes(a); }
                        break;
                    default:
                        if (isNull) Long(-1);
                        else
                        {
                            var a = Encoding.Unicode.GetBytes((string)v);
                            Long(a.Length);
                            if (a.Length > 0) { Int(a.Length); Bytes(a); }
                            Int(0);
                        }
                        break;
                }
            }
        }

        void DateTimeValue(DateTime v)
        {
            int days = (v.Date - Tds.Epoch1900).Days;
            long ticks = (long)Math.Round(v.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
            if (ticks >= 300L * 86400) { days++; ticks = 0; }
            Int(days); Int((int)(uint)ticks);
        }

        void DecimalValue(decimal v, byte scale)
        {
            decimal unscaled = Math.Abs(Math.Round(v, scale, MidpointRounding.AwayFromZero));
            for (int i = 0; i < scale; i++) unscaled *= 10;
            int[] bits = decimal.GetBits(decimal.Truncate(unscaled));
            Byte(17);
            Byte(v < 0 ? 0 : 1);
            Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
        }
    }
}
