// Stand-in for the Orion Pro SQL Server database (its dbo.pLogData event log) that 002's OrionEventProcessor polls:
// a small TDS (SQL Server protocol) listener on 127.0.0.1 that takes any login and answers the processor's one query
// (SELECT <columns> FROM dbo.pLogData WHERE TimeVal > @TimeValue ORDER BY TimeVal) from the rows put in its table.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace OrionProSql
{
    public sealed class OrionLogDatabase : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();
        private volatile bool _stopped;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public OrionLogDatabase()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "OrionLogDatabase" }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Adds a row to dbo.pLogData: column name to value (int, string, DateTime, Guid or null).</summary>
        public void Insert(IDictionary<string, object> row)
        {
            lock (_rows)
                _rows.Add(new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase));
        }

        private void Accept()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (!_stopped)
                    {
                        byte type;
                        var message = ReadMessage(stream, out type);
                        if (message == null)
                            return;
                        if (type == 0x12) // PRELOGIN: version, encryption not supported
                            Send(stream, new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 11, 0, 0, 0, 0, 0, 0x02 });
                        else if (type == 0x10) // LOGIN7: any user
                            Send(stream, LoginAck());
                        else if (type == 0x03) // RPC: sp_executesql
                            Send(stream, Rpc(message));
                        else if (type == 0x01) // SQL batch
                            Send(stream, Done(0xFD, 0, 0));
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            while (true)
            {
                var header = ReadExactly(stream, 8);
                if (header == null)
                    return null;
                type = header[0];
                var body = ReadExactly(stream, ((header[2] << 8) | header[3]) - 8);
                if (body == null)
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            const int max = 4096 - 8;
            byte packet = 1;
            for (int offset = 0; offset < payload.Length || offset == 0; offset += max)
            {
                var size = Math.Min(max, payload.Length - offset);
                var header = new byte[] { 0x04, (byte)(offset + size >= payload.Length ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0 };
                stream.Write(header, 0, 8);
                stream.Write(payload, offset, size);
                if (size == 0)
                    break;
            }
            stream.Flush();
        }

        private static byte[] LoginAck()
        {
            var o = new MemoryStream();
            var w = new BinaryWriter(o);
            var name = Encoding.Unicode.GetBytes("OrionLogDatabase");
            w.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 }); // ENVCHANGE: the collation
            var size = Encoding.Unicode.GetBytes("4096");
            w.Write((byte)0xE3); // ENVCHANGE: the packet size
            w.Write((ushort)(3 + 2 * size.Length));
            w.Write((byte)4);
            w.Write((byte)4);
            w.Write(size);
            w.Write((byte)4);
            w.Write(size);
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 11, 0, 0, 0 });
            w.Write(Done(0xFD, 0, 0));
            return o.ToArray();
        }

        private static byte[] Done(byte token, ushort status, long rows)
        {
            var o = new MemoryStream();
            var w = new BinaryWriter(o);
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rows);
            return o.ToArray();
        }

        // sp_executesql @stmt, @params, @TimeValue ...: the statement and its parameters' values.
        private byte[] Rpc(byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message));
            r.ReadBytes((int)r.ReadUInt32() - 4); // ALL_HEADERS
            var nameLength = r.ReadUInt16();
            if (nameLength == 0xFFFF)
                r.ReadUInt16();
            else
                r.ReadBytes(nameLength * 2);
            r.ReadUInt16(); // option flags
            string statement = null;
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte(); // status
                var value = ReadValue(r);
                if (statement == null)
                    statement = (string)value;
                else
                    parameters[name] = value;
            }
            return Select(statement, parameters);
        }

        private static object ReadValue(BinaryReader r)
        {
            var type = r.ReadByte();
            switch (type)
            {
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                    var maxLength = r.ReadUInt16();
                    r.ReadBytes(5); // collation
                    if (maxLength == 0xFFFF) // PLP
                    {
                        var total = r.ReadUInt64();
                        if (total == ulong.MaxValue)
                            return null;
                        var text = new MemoryStream();
                        for (uint chunk; (chunk = r.ReadUInt32()) != 0;)
                            text.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
                        return Encoding.Unicode.GetString(text.ToArray());
                    }
                    var length = r.ReadUInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                case 0x6F: // DATETIMN
                    r.ReadByte();
                    return r.ReadByte() == 0 ? (object)null : FromDateTime(r.ReadInt32(), r.ReadUInt32());
                case 0x26: // INTN
                    r.ReadByte();
                    var size = r.ReadByte();
                    return size == 0 ? (object)null : size == 8 ? r.ReadInt64() : size == 2 ? r.ReadInt16() : size == 1 ? r.ReadByte() : (object)r.ReadInt32();
                default:
                    throw new NotSupportedException("parameter type " + type);
            }
        }

        private static DateTime FromDateTime(int days, uint ticks)
        {
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private byte[] Select(string statement, Dictionary<string, object> parameters)
        {
            var match = Regex.Match(statement ?? "", @"^\s*SELECT\s+(.+?)\s+FROM\s+dbo\.pLogData\s+WHERE\s+TimeVal\s*>\s*(@\w+)\s+ORDER\s+BY\s+TimeVal\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success)
                throw new NotSupportedException(statement);
            var columns = match.Groups[1].Value.Split(',').Select(c => c.Trim()).ToArray();
            var after = (DateTime)parameters[match.Groups[2].Value];
            List<Dictionary<string, object>> rows;
            lock (_rows)
                rows = _rows.Where(row => row.ContainsKey("TimeVal") && (DateTime)row["TimeVal"] > after).OrderBy(row => (DateTime)row["TimeVal"]).ToList();

            var o = new MemoryStream();
            var w = new BinaryWriter(o);
            var types = columns.Select(c => rows.Select(row => row.TryGetValue(c, out var v) ? v : null).FirstOrDefault(v => v != null)?.GetType() ?? typeof(int)).ToArray();
            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            for (int i = 0; i < columns.Length; i++)
            {
                w.Write(0u);
                w.Write((ushort)0x0001); // nullable
                if (types[i] == typeof(string))
                {
                    w.Write((byte)0xE7);
                    w.Write((ushort)8000);
                    w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                }
                else if (types[i] == typeof(DateTime))
                    w.Write(new byte[] { 0x6F, 8 });
                else if (types[i] == typeof(Guid))
                    w.Write(new byte[] { 0x24, 16 });
                else
                    w.Write(new byte[] { 0x26, 4 });
                w.Write((byte)columns[i].Length);
                w.Write(Encoding.Unicode.GetBytes(columns[i]));
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns.Length; i++)
                {
                    row.TryGetValue(columns[i], out var value);
                    if (types[i] == typeof(string))
                    {
                        var bytes = value == null ? null : Encoding.Unicode.GetBytes((string)value);
                        w.Write(bytes == null ? (ushort)0xFFFF : (ushort)bytes.Length);
                        if (bytes != null)
                            w.Write(bytes);
                    }
                    else if (value == null)
                        w.Write((byte)0);
                    else if (types[i] == typeof(DateTime))
                    {
                        var time = (DateTime)value;
                        w.Write((byte)8);
                        w.Write((int)(time.Date - new DateTime(1900, 1, 1)).TotalDays);
                        w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                    else if (types[i] == typeof(Guid))
                    {
                        w.Write((byte)16);
                        w.Write(((Guid)value).ToByteArray());
                    }
                    else
                    {
                        w.Write((byte)4);
                        w.Write(Convert.ToInt32(value));
                    }
                }
            }
            w.Write(Done(0xFF, 0x0011, rows.Count));
            w.Write(new byte[] { 0x79, 0, 0, 0, 0 });
            w.Write(Done(0xFE, 0, 0));
            return o.ToArray();
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
            // The connections still open end too, as a stopped server's would: a client waiting on one learns it at once.
            lock (_clients)
                foreach (var client in _clients)
                    client.Close();
        }
    }
}
