// Заглушка Microsoft SQL Server: протокол TDS 7.4 в той мере, в какой его использует SqlClient Mono
// (PRELOGIN без шифрования, LOGIN7, SQLBatch, RPC sp_executesql, Attention; результаты COLMETADATA/ROW/DONE, ошибки ERROR).
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub
{
    public class TdsSession
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
        /// <summary>
        /// Replies are always cut into packets of at most 4096 bytes, whatever packet size the
        /// client asked for in LOGIN7. SQL Server instead confirms the size it uses with a
        /// packet-size ENVCHANGE, which this stub never sends.
        /// </summary>
        const int PacketSize = 4096;

        readonly NetworkStream stream;
        readonly Engine engine;
        Session session;

        public TdsSession(TcpClient client, Engine engine)
        {
            stream = client.GetStream();
            this.engine = engine;
        }

        public void Run()
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (data == null) return;
                switch (type)
                {
                    case PreLogin: Send(PreLoginReply()); break;
                    case Login7: Send(LoginReply(data)); break;
                    case SqlBatch: Send(BatchReply(data)); break;
                    case Rpc: Send(RpcReply(data)); break;
                    case Attention: Send(Done(0x0020, 0)); break;
                    default: Send(Error(0, $"Неподдерживаемый тип пакета TDS 0x{type:X2}", 20)); break;
                }
            }
        }

        (byte, byte[]) ReadMessage()
        {
            var body = new MemoryStream();
            byte type = 0;
            while (true)
            {
                byte[] header = ReadExact(8);
                if (header == null) return (0, null);
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] part = ReadExact(length - 8);
                if (part == null) return (0, null);
                body.Write(part);
                if ((header[1] & 0x01) != 0) return (type, body.ToArray());
            }
        }

        byte[] ReadExact(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }

        void Send(byte[] message)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, message.Length - offset);
                bool last = offset + size >= message.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                // Header bytes 4–5 (SPID) and 7 (window) stay zero in this stub, whereas SQL
                // Server puts the session's SPID into every reply packet.
                packet[6] = id++;
                Buffer.BlockCopy(message, offset, packet, 8, size);
                stream.Write(packet);
                offset += size;
            } while (offset < message.Length);
        }

        static byte[] PreLoginReply()
        {
            // VERSION, ENCRYPTION = ENCRYPT_NOT_SUP, INSTOPT, THREADID, MARS
            var w = new TdsWriter();
            byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Byte((byte)i);
                w.UShortBE(offset);
                w.UShortBE(values[i].Length);
                offset += values[i].Length;
            }
            w.Byte(0xFF);
            foreach (var v in values) w.Bytes(v);
            return w.ToArray();
        }

        byte[] LoginReply(byte[] data)
        {
            string Str(int pos) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, pos), BitConverter.ToUInt16(data, pos + 2) * 2);
            string user = Str(40);
            int passOffset = BitConverter.ToUInt16(data, 44), passLength = BitConverter.ToUInt16(data, 46) * 2;
            byte[] pass = new byte[passLength];
            for (int i = 0; i < passLength; i++)
            {
                byte b = (byte)(data[passOffset + i] ^ 0xA5);
                pass[i] = (byte)((b << 4) | (b >> 4));
            }
            string password = Encoding.Unicode.GetString(pass);
            string database = Str(68);

            if (!engine.CheckLogin(user, password))
            {
                var fail = new TdsWriter();
                fail.Bytes(Error(18456, $"Login failed for user '{user}'.", 14));
                fail.Bytes(Done(0x0002, 0));
                return fail.ToArray();
            }
            session = new Session(engine, user);
            var w = new TdsWriter();
            // An empty database name in LOGIN7 makes the stub report "bks" as the current
            // database, whereas SQL Server would switch to the login's default database.
            EnvChange(w, 1, string.IsNullOrEmpty(database) ? "bks" : database, "master");
            // сортировка базы: SqlClient берет ее для строковых параметров RPC
            w.Byte(0xE3);
            w.UShort(Collation.Length + 3);
            w.Byte(7);
            w.Byte((byte)Collation.Length);
            w.Bytes(Collation);
            w.Byte(0);
            // LOGINACK
            var ack = new TdsWriter();
            ack.Byte(1);
            ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            ack.BVarChar("Microsoft SQL Server");
            ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
            w.Byte(0xAD);
            w.UShort(ack.Length);
            w.Bytes(ack.ToArray());
            w.Bytes(Done(0, 0));
            return w.ToArray();
        }

        static void EnvChange(TdsWriter w, byte type, string newValue, string oldValue)
        {
            var body = new TdsWriter();
            body.Byte(type);
            body.BVarChar(newValue);
            body.BVarChar(oldValue);
            w.Byte(0xE3);
            w.UShort(body.Length);
            w.Bytes(body.ToArray());
        }

        byte[] BatchReply(byte[] data)
        {
            int headers = BitConverter.ToInt32(data, 0);
            string sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
            return Execute(sql, null, null, 0xFD);
        }

        /// <summary>
        /// RPC: только sp_executesql (ProcID 10) - текст, объявления параметров и их значения
        /// (nvarchar, ntext, intn, как их передает SqlClient)
        /// </summary>
        byte[] RpcReply(byte[] data)
        {
            int pos = BitConverter.ToInt32(data, 0);
            int nameLength = BitConverter.ToUInt16(data, pos);
            if (nameLength != 0xFFFF || BitConverter.ToUInt16(data, pos + 2) != 10)
            {
                var w = new TdsWriter();
                w.Bytes(Error(2812, "Заглушка выполняет из RPC только sp_executesql", 16));
                w.Bytes(Done(0x0002, 0, 0xFE));
                return w.ToArray();
            }
            pos += 6;
            var values = new List<(string, object)>();
            while (pos < data.Length)
            {
                string name = Encoding.Unicode.GetString(data, pos + 1, data[pos] * 2);
                pos += 1 + data[pos] * 2 + 1;
                values.Add((name, ReadParam(data, ref pos)));
            }
            var parameters = values.Skip(2).ToDictionary(v => v.Item1, v => v.Item2, StringComparer.OrdinalIgnoreCase);
            return Execute((string)values[0].Item2, values.Count > 1 ? (string)values[1].Item2 : null, parameters, 0xFE);
        }

        static object ReadParam(byte[] data, ref int pos)
        {
            byte type = data[pos++];
            switch (type)
            {
                case 0x26:
                    {
                        int length = data[pos + 1];
                        pos += 2 + length;
                        return length == 4 ? BitConverter.ToInt32(data, pos - 4) : length == 8 ? BitConverter.ToInt64(data, pos - 8) : (object)null;
                    }
                case 0x63:
                    {
                        pos += 4 + 5;
                        int length = BitConverter.ToInt32(data, pos);
                        pos += 4;
                        if (length < 0) return null;
                        pos += length;
                        return Encoding.Unicode.GetString(data, pos - length, length);
                    }
                case 0xE7:
                    {
                        int max = BitConverter.ToUInt16(data, pos);
                        pos += 2 + 5;
                        if (max != 0xFFFF)
                        {
                            int length = BitConverter.ToUInt16(data, pos);
                            pos += 2;
                            if (length == 0xFFFF) return null;
                            pos += length;
                            return Encoding.Unicode.GetString(data, pos - length, length);
                        }
                        long total = BitConverter.ToInt64(data, pos);
                        pos += 8;
                        if (total == -1) return null;
                        var text = new MemoryStream();
                        for (int chunk; (chunk = BitConverter.ToInt32(data, pos)) != 0; pos += chunk)
                            text.Write(data, pos += 4, chunk);
                        pos += 4;
                        return Encoding.Unicode.GetString(text.ToArray());
                    }
                default: throw new IOException($"Неподдерживаемый тип параметра RPC 0x{type:X2}");
            }
        }

        /// <summary>Выполняет текст (с параметрами sp_executesql) и пишет ответ, завершая его токеном done</summary>
        byte[] Execute(string sql, string declarations, Dictionary<string, object> parameters, byte done)
        {
            var w = new TdsWriter();
            if (session == null)
            {
                w.Bytes(Error(18456, "Login failed.", 14));
                w.Bytes(Done(0x0002, 0, done));
                return w.ToArray();
            }
            var result = engine.Execute(session, sql, declarations, parameters);
            foreach (var rs in result.Sets)
            {
                WriteResultSet(w, rs);
                w.Bytes(Done(0x0011, rs.Rows.Count));
            }
            if (result.Error != null)
            {
                w.Bytes(Error(result.Error.Number, result.Error.Message, result.Error.Class));
                w.Bytes(Done(0x0002, 0, done));
            }
            else
                w.Bytes(Done(0x0000, 0, done));
            return w.ToArray();
        }

        static byte[] Done(int status, long count, byte token = 0xFD)
        {
            var w = new TdsWriter();
            w.Byte(token);
            w.UShort(status);
            // CurCmd is fixed at 0xC1 for every DONE token here, while SQL Server reports the
            // command that actually produced the token.
            w.UShort(0xC1);
            w.Long(count);
            return w.ToArray();
        }

        static byte[] Error(int number, string message, int severity)
        {
            var body = new TdsWriter();
            body.Int(number);
            body.Byte(1);
            body.Byte((byte)severity);
            body.UShort(message.Length);
            body.Bytes(Encoding.Unicode.GetBytes(message));
            body.BVarChar("mcub-sqlstub");
            body.BVarChar("");
            // The line number is always 1, the server name is fixed and the procedure name is
            // empty. SQL Server fills these from the statement that raised the error.
            body.Int(1);
            var w = new TdsWriter();
            w.Byte(0xAA);
            w.UShort(body.Length);
            w.Bytes(body.ToArray());
            return w.ToArray();
        }

        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void WriteResultSet(TdsWriter w, ResultSet rs)
        {
            int[] scales = new int[rs.Columns.Count];
            w.Byte(0x81);
            w.UShort(rs.Columns.Count);
            for (int i = 0; i < rs.Columns.Count; i++)
            {
                Column c = rs.Columns[i];
                w.Int(0);
                // Every column is declared nullable with user type 0, whatever the engine knows
                // about it. SQL Server reports the real nullability and user type.
                w.UShort(0x0001 | 0x0008); // nullable, updateable unknown
                switch (c.Type)
                {
                    case SqlType.Int: w.Byte(0x26); w.Byte(4); break;
                    case SqlType.BigInt: w.Byte(0x26); w.Byte(8); break;
                    case SqlType.Bit: w.Byte(0x68); w.Byte(1); break;
                    case SqlType.Float: w.Byte(0x6D); w.Byte(8); break;
                    case SqlType.DateTime: w.Byte(0x6F); w.Byte(8); break;
                    case SqlType.Guid: w.Byte(0x24); w.Byte(16); break;
                    case SqlType.Decimal:
                        scales[i] = c.Scale >= 0 ? c.Scale : rs.Rows.Select(r => r[i] is decimal d ? Values.ScaleOf(d) : 0).DefaultIfEmpty(0).Max();
                        // Decimal columns are always sent with precision 38. The scale comes from
                        // the column, or else from the largest scale found among that column's
                        // values. With values 1.5 and 2.25 and no column scale, the scale is 2.
                        w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte((byte)scales[i]);
                        break;
                    // Every other type, including fixed-length strings, goes out as nvarchar(max)
                    // with the stub's collation. SQL Server would send the declared type and
                    // length.
                    default: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation); break;
                }
                w.BVarChar(c.Name ?? "");
            }
            foreach (object[] row in rs.Rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < rs.Columns.Count; i++)
                    WriteValue(w, rs.Columns[i].Type, scales[i], row[i]);
            }
        }

        static void WriteValue(TdsWriter w, SqlType type, int scale, object value)
        {
            if (type == SqlType.String)
            {
                if (value == null) { w.Long(-1); return; }
                byte[] s = Encoding.Unicode.GetBytes(Values.ToStr(value));
                w.Long(s.Length);
                if (s.Length > 0) { w.Int(s.Length); w.Bytes(s); }
                w.Int(0);
                return;
            }
            if (value == null) { w.Byte(0); return; }
            value = Values.Convert(value, type, scale);
            switch (type)
            {
                case SqlType.Int: w.Byte(4); w.Int((int)value); break;
                case SqlType.BigInt: w.Byte(8); w.Long((long)value); break;
                case SqlType.Bit: w.Byte(1); w.Byte((bool)value ? (byte)1 : (byte)0); break;
                case SqlType.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes((double)value)); break;
                case SqlType.Guid: w.Byte(16); w.Bytes(((Guid)value).ToByteArray()); break;
                case SqlType.DateTime:
                    DateTime d = (DateTime)value;
                    w.Byte(8);
                    w.Int((d.Date - new DateTime(1900, 1, 1)).Days);
                    w.Int((int)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case SqlType.Decimal:
                    decimal m = Math.Round((decimal)value, scale);
                    var bits = decimal.GetBits(m);
                    System.Numerics.BigInteger mantissa = new System.Numerics.BigInteger((uint)bits[0])
                        | (new System.Numerics.BigInteger((uint)bits[1]) << 32) | (new System.Numerics.BigInteger((uint)bits[2]) << 64);
                    int current = (bits[3] >> 16) & 0xFF;
                    mantissa *= System.Numerics.BigInteger.Pow(10, scale - current);
                    byte[] digits = new byte[16];
                    byte[] raw = mantissa.ToByteArray();
                    Array.Copy(raw, digits, Math.Min(raw.Length, 16));
                    w.Byte(17);
                    w.Byte(m < 0 ? (byte)0 : (byte)1);
                    w.Bytes(digits);
                    break;
            }
        }
    }

    class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public int Length => (int)ms.Length;
        public void Byte(byte b) => ms.WriteByte(b);
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public void UShortBE(int v) { Byte((byte)(v >> 8)); Byte((byte)v); }
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));
        public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() => ms.ToArray();
    }
}
