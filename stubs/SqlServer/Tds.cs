// Stand-in for SQL Server's wire layer: the TDS 7.4 packets and tokens (MS-TDS) that the
// managed System.Data.SqlClient reads and writes, nothing more.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Column kinds this server sends, each with its own TDS type; numbers widen in this order.</summary>
    enum Kind { Int, BigInt, Decimal, Float, DateTime, Bit, Binary, Text }

    /// <summary>Reads one message (all packets up to end-of-message) and writes replies as packets.</summary>
    class TdsStream
    {
        const int PacketSize = 4096;
        readonly Stream _net;
        byte _packetId;

        public TdsStream(Stream net) { _net = net; }

        /// <summary>Returns false when the client has closed the connection.</summary>
        public bool ReadMessage(out byte type, out byte status, out byte[] payload)
        {
            var body = new MemoryStream();
            type = 0; status = 0; payload = null;
            bool first = true;
            while (true)
            {
                byte[] head = ReadExactly(8);
                if (head == null) return false;
                int length = (head[2] << 8) | head[3];
                byte[] data = ReadExactly(length - 8);
                if (data == null) return false;
                if (first) { type = head[0]; status = head[1]; first = false; }
                body.Write(data, 0, data.Length);
                if ((head[1] & 0x01) != 0) break;
            }
            payload = body.ToArray();
            return true;
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = _net.Read(buffer, done, count - done);
                if (n <= 0) return null;
                done += n;
            }
            return buffer;
        }

        /// <summary>Sends the bytes as one message of the given packet type.</summary>
        public void Send(byte type, byte[] data)
        {
            int offset = 0;
            do
            {
                int chunk = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                var packet = new byte[chunk + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                // Bytes 4 and 5, the SPID, stay zero in this stub. SQL Server puts the session's
                // SPID there in every packet it sends.
                packet[6] = ++_packetId;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                _net.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < data.Length);
            _net.Flush();
        }
    }

    /// <summary>Reads the little-endian fields of a request payload.</summary>
    class PayloadReader
    {
        public readonly byte[] Data;
        public int Pos;

        public PayloadReader(byte[] data, int pos = 0) { Data = data; Pos = pos; }

        public byte Byte() { return Data[Pos++]; }
        public ushort UShort() { Pos += 2; return BitConverter.ToUInt16(Data, Pos - 2); }
        public int Int() { Pos += 4; return BitConverter.ToInt32(Data, Pos - 4); }
        public long Long() { Pos += 8; return BitConverter.ToInt64(Data, Pos - 8); }
        public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(Data, Pos, b, 0, n); Pos += n; return b; }
        public string Unicode(int chars) { Pos += chars * 2; return Encoding.Unicode.GetString(Data, Pos - chars * 2, chars * 2); }
        public string BVarChar() { return Unicode(Byte()); }

        /// <summary>Skips the ALL_HEADERS block that starts SQL batch, RPC and transaction requests.</summary>
        public void SkipAllHeaders() { int total = BitConverter.ToInt32(Data, Pos); Pos += total; }

        /// <summary>Reads an RPC parameter's TYPE_INFO and its value; null for a NULL value.</summary>
        public object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                case 0x6D: // FLTN
                case 0x68: // BITN
                case 0x6F: // DATETIMN
                case 0x24: // GUID
                    {
                        Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        byte[] v = Bytes(n);
                        if (type == 0x26) return n == 1 ? v[0] : n == 2 ? BitConverter.ToInt16(v, 0) : n == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
                        if (type == 0x6D) return n == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                        if (type == 0x68) return v[0] != 0;
                        if (type == 0x24) return new Guid(v).ToString();
                        return n == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                            : Tds.FromDateTimeBytes(BitConverter.ToInt32(v, 0), BitConverter.ToUInt32(v, 4));
                    }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        Byte(); Byte();
                        byte scale = Byte();
                        int n = Byte();
                        if (n == 0) return null;
                        bool positive = Byte() == 1;
                        byte[] v = Bytes(n - 1);
                        var bits = new int[3];
                        for (int i = 0; i < Math.Min(12, v.Length); i++) bits[i / 4] |= v[i] << (8 * (i % 4));
                        return new decimal(bits[0], bits[1], bits[2], !positive, scale);
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                case 0xA5: case 0xAD: // VARBINARY, BINARY
                    {
                        int max = UShort();
                        bool text = type != 0xA5 && type != 0xAD;
                        if (text) Bytes(5);
                        byte[] v;
                        if (max == 0xFFFF) v = Plp();
                        else { int n = UShort(); v = n == 0xFFFF ? null : Bytes(n); }
                        return v == null || !text ? (object)v : Decode(type, v);
                    }
                case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
                    {
                        Int();
                        if (type != 0x22) Bytes(5);
                        int n = Int();
                        if (n == -1) return null;
                        byte[] v = Bytes(n);
                        return type == 0x22 ? (object)v : Decode(type, v);
                    }
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
            }
        }

        static string Decode(byte type, byte[] v)
        {
            return type == 0xA7 || type == 0xAF || type == 0x23 ? Encoding.GetEncoding(1252).GetString(v) : Encoding.Unicode.GetString(v);
        }

        /// <summary>Reads a partially length-prefixed value: total length, then chunks up to a zero chunk.</summary>
        byte[] Plp()
        {
            if ((ulong)Long() == ulong.MaxValue) return null;
            var all = new MemoryStream();
            for (int n = Int(); n != 0; n = Int()) all.Write(Bytes(n), 0, n);
            return all.ToArray();
        }
    }

    /// <summary>Collects the tokens of one reply.</summary>
    class TokenWriter
    {
        // Latin1_General_CI_AS: LCID 0x0409, case-insensitive flags, sort id 52.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        readonly MemoryStream _out = new MemoryStream();
        readonly BinaryWriter _w;

        public TokenWriter() { _w = new BinaryWriter(_out, Encoding.Unicode); }

        public byte[] ToArray() { return _out.ToArray(); }
        public void Byte(int b) { _w.Write((byte)b); }
        public void Short(int v) { _w.Write((ushort)v); }
        public void Int(int v) { _w.Write(v); }
        public void Bytes(byte[] b) { _w.Write(b); }
        public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { Short(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token whose body is prefixed with its two-byte length.</summary>
        void Sized(byte token, Action<TokenWriter> body)
        {
            var inner = new TokenWriter();
            body(inner);
            byte[] b = inner.ToArray();
            Byte(token); Short(b.Length); Bytes(b);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Sized(0xE3, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });
        }

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, t => { t.Byte(type); t.Byte(newValue.Length); t.Bytes(newValue); t.Byte(oldValue.Length); t.Bytes(oldValue); });
        }

        public void LoginAck(string program, int major, int minor, int build)
        {
            Sized(0xAD, t =>
            {
                t.Byte(1);
                // The ack always names TDS 7.4 here, whatever version the login asked for. SQL
                // Server answers with the version it agrees on with the client.
                t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                t.BVarChar(program);
                t.Bytes(new[] { (byte)major, (byte)minor, (byte)(build >> 8), (byte)build });
            });
        }

        public void Error(int number, string message, string server)
        {
            Sized(0xAA, t =>
            {
                t.Int(number); t.Byte(1); t.Byte(16);
                t.USVarChar(message); t.BVarChar(server); t.BVarChar(""); t.Int(1);
            });
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF) with status and row count.</summary>
        public void Done(byte token, int status, int command, long rows)
        {
            Byte(token); Short(status); Short(command); _w.Write(rows);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ColMetadata(string[] names, Kind[] kinds, int[] scales)
        {
            Byte(0x81); Short(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                // Every column is marked nullable with user type 0 in this stub. SQL Server
                // reports each column's own nullability and user type.
                Int(0); Short(0x0001);
                switch (kinds[i])
                {
                    case Kind.Int: Byte(0x26); Byte(4); break;
                    case Kind.BigInt: Byte(0x26); Byte(8); break;
                    case Kind.Float: Byte(0x6D); Byte(8); break;
                    // Precision is always 38 in this stub. SQL Server sends the column's declared
                    // precision.
                    case Kind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(scales[i]); break;
                    case Kind.DateTime: Byte(0x6F); Byte(8); break;
                    case Kind.Bit: Byte(0x68); Byte(1); break;
                    case Kind.Binary: Byte(0xA5); Short(0xFFFF); break;
                    default: Byte(0xE7); Short(0xFFFF); Bytes(Collation); break;
                }
                BVarChar(names[i]);
            }
        }

        public void Row(object[] values, Kind[] kinds, int[] scales)
        {
            Byte(0xD1);
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                bool plp = kinds[i] == Kind.Binary || kinds[i] == Kind.Text;
                if (v == null) { if (plp) _w.Write(ulong.MaxValue); else Byte(0); continue; }
                switch (kinds[i])
                {
                    case Kind.Int: Byte(4); Int(Convert.ToInt32(v)); break;
                    case Kind.BigInt: Byte(8); _w.Write(Convert.ToInt64(v)); break;
                    case Kind.Float: Byte(8); _w.Write(Convert.ToDouble(v)); break;
                    case Kind.Bit: Byte(1); Byte(Convert.ToBoolean(v) ? 1 : 0); break;
                    case Kind.DateTime:
                        {
                            var d = (DateTime)v;
                            Byte(8); Int((d.Date - new DateTime(1900, 1, 1)).Days);
                            _w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                            break;
                        }
                    case Kind.Decimal:
                        {
                            decimal d = Convert.ToDecimal(v);
                            decimal whole = Math.Abs(decimal.Round(d * Tds.Pow10(scales[i]), 0));
                            int[] bits = decimal.GetBits(whole);
                            Byte(17); Byte(d < 0 ? 0 : 1);
                            Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
                            break;
                        }
                    default:
                        {
                            byte[] b = v as byte[] ?? Encoding.Unicode.GetBytes(Tds.AsText(v));
                            _w.Write((ulong)b.Length);
                            if (b.Length > 0) { Int(b.Length); Bytes(b); }
                            Int(0);
                            break;
                        }
                }
            }
        }
    }

    static class Tds
    {
        public static DateTime FromDateTimeBytes(int days, uint ticks)
        {
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
        }

        public static decimal Pow10(int n)
        {
            decimal p = 1;
            for (int i = 0; i < n; i++) p *= 10;
            return p;
        }

        public static string AsText(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff");
            return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The kind of a single value as SQLite handed it back.</summary>
        public static Kind KindOf(object v, bool declaredBig)
        {
            if (v is long || v is int || v is short || v is byte)
                return !declaredBig && Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue ? Kind.Int : Kind.BigInt;
            if (v is double || v is float) return Kind.Float;
            if (v is decimal) return Kind.Decimal;
            if (v is DateTime) return Kind.DateTime;
            if (v is bool) return Kind.Bit;
            if (v is byte[]) return Kind.Binary;
            return Kind.Text;
        }

        /// <summary>The kind for a column with no values, from its declared SQLite type.</summary>
        public static Kind KindOfDeclared(string declared)
        {
            string d = (declared ?? "").ToUpperInvariant();
            if (d.Contains("BIGINT")) return Kind.BigInt;
            if (d.Contains("INT")) return Kind.Int;
            if (d.Contains("REAL") || d.Contains("FLOA") || d.Contains("DOUB")) return Kind.Float;
            if (d.Contains("DEC") || d.Contains("NUM") || d.Contains("MONEY")) return Kind.Decimal;
            if (d.Contains("DATE") || d.Contains("TIME")) return Kind.DateTime;
            if (d.Contains("BIT") || d.Contains("BOOL")) return Kind.Bit;
            if (d.Contains("BLOB") || d.Contains("BINARY")) return Kind.Binary;
            return Kind.Text;
        }

        /// <summary>Joins two kinds seen in one column: numbers widen, anything else falls back to text.</summary>
        public static Kind Widen(Kind a, Kind b)
        {
            if (a == b) return a;
            return a <= Kind.Float && b <= Kind.Float ? (Kind)Math.Max((int)a, (int)b) : Kind.Text;
        }
    }
}
