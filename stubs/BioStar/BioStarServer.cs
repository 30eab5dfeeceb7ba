// Stand-in for the access-control server (BioStar 2) that CalneTia's event receiver and configurator talk to: its
// REST API (login, logout, start of the event stream, the lists of devices, doors and their groups) and its event web
// socket (/wsapi), on one HTTP port of 127.0.0.1. It keeps the sessions it opened, answers the lists it is given and
// sends each event it is handed to the sockets whose session started the event stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs.BioStar
{
    public sealed class BioStarServer : IDisposable
    {
        private const int SessionErrorCode = 101;

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string _userName;
        private readonly string _password;
        private readonly object _syncRoot = new object();
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly HashSet<string> _startedSessions = new HashSet<string>();
        private readonly List<KeyValuePair<string, Stream>> _sockets = new List<KeyValuePair<string, Stream>>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public BioStarServer(string userName, string password)
        {
            _userName = userName;
            _password = password;
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "BioStar stand-in" }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public List<JObject> Devices { get; } = new List<JObject>();
        public List<JObject> DeviceGroups { get; } = new List<JObject>();
        public List<JObject> Doors { get; } = new List<JObject>();
        public List<JObject> DoorGroups { get; } = new List<JObject>();

        /// <summary>The sessions whose event stream is started and whose socket is open.</summary>
        public int ListeningSockets
        {
            get { lock (_syncRoot) return _sockets.Count(s => _startedSessions.Contains(s.Key)); }
        }

        /// <summary>Sends the event ({"Event": ...}) to every socket whose session started the event stream.</summary>
        public void Publish(JObject accessEvent)
        {
            var message = new JObject { ["Event"] = accessEvent }.ToString(Newtonsoft.Json.Formatting.None);
            lock (_syncRoot)
                foreach (var socket in _sockets.Where(s => _startedSessions.Contains(s.Key)))
                    TrySend(socket.Value, 1, Encoding.UTF8.GetBytes(message));
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_syncRoot)
                foreach (var client in _clients)
                    client.Close();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_syncRoot)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var requestLine = ReadLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                        headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                    string contentLength;
                    var body = new byte[headers.TryGetValue("Content-Length", out contentLength) ? int.Parse(contentLength) : 0];
                    for (var read = 0; read < body.Length;)
                        read += stream.Read(body, read, body.Length - read);

                    string session;
                    headers.TryGetValue("bs-session-id", out session);
                    var path = requestLine[1].Split('?')[0];
                    if (path == "/wsapi" && headers.ContainsKey("Sec-WebSocket-Key"))
                        ServeSocket(stream, headers["Sec-WebSocket-Key"]);
                    else
                        Answer(stream, requestLine[0], path, session, Encoding.UTF8.GetString(body));
                }
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private void Answer(Stream stream, string method, string path, string session, string body)
        {
            if (method == "POST" && path == "/api/login")
            {
                var user = JObject.Parse(body)["User"];
                if ((string)user?["login_id"] != _userName || (string)user?["password"] != _password)
                {
                    Send(stream, 401, Status(SessionErrorCode, "Login failed"), null);
                    return;
                }
                var newSession = Guid.NewGuid().ToString("N");
                lock (_syncRoot)
                    _sessions.Add(newSession);
                Send(stream, 200, Status(0, "Success"), newSession);
                return;
            }

            bool known;
            lock (_syncRoot)
                known = session != null && _sessions.Contains(session);
            if (!known)
            {
                Send(stream, 401, Status(SessionErrorCode, "Login required"), null);
                return;
            }

            string collection;
            List<JObject> rows;
            switch (method + " " + path)
            {
                case "POST /api/logout":
                    lock (_syncRoot)
                    {
                        _sessions.Remove(session);
                        _startedSessions.Remove(session);
                    }
                    Send(stream, 200, Status(0, "Success"), null);
                    return;
                case "POST /api/events/start":
                    lock (_syncRoot)
                        _startedSessions.Add(session);
                    Send(stream, 200, Status(0, "Success"), null);
                    return;
                case "GET /api/devices": collection = "DeviceCollection"; rows = Devices; break;
                case "GET /api/device_groups": collection = "DeviceGroupCollection"; rows = DeviceGroups; break;
                case "GET /api/doors": collection = "DoorCollection"; rows = Doors; break;
                case "GET /api/door_groups": collection = "DoorGroupCollection"; rows = DoorGroups; break;
                default:
                    Send(stream, 404, Status(404, "Not found"), null);
                    return;
            }
            var reply = Status(0, "Success");
            lock (_syncRoot)
                reply[collection] = new JObject { ["total"] = rows.Count.ToString(), ["rows"] = new JArray(rows.ToArray()) };
            Send(stream, 200, reply, null);
        }

        // The socket's first message names its session ("bs-session-id=..."); the answer's code is 0 for a known one.
        private void ServeSocket(Stream stream, string key)
        {
            string accept;
            using (var sha1 = SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var head = "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);

            string session = null;
            try
            {
                while (true)
                {
                    int opcode;
                    var payload = ReadFrame(stream, out opcode);
                    if (opcode == 8)
                    {
                        lock (_syncRoot)
                            TrySend(stream, 8, payload);
                        return;
                    }
                    if (opcode == 9)
                    {
                        lock (_syncRoot)
                            TrySend(stream, 10, payload);
                        continue;
                    }
                    var text = Encoding.UTF8.GetString(payload);
                    if (session != null || !text.StartsWith("bs-session-id=", StringComparison.Ordinal))
                        continue;
                    session = text.Substring("bs-session-id=".Length);
                    lock (_syncRoot)
                    {
                        var known = _sessions.Contains(session);
                        TrySend(stream, 1, Encoding.UTF8.GetBytes(Status(known ? 0 : SessionErrorCode, known ? "Success" : "Login required").ToString()));
                        if (known)
                            _sockets.Add(new KeyValuePair<string, Stream>(session, stream));
                    }
                }
            }
            finally
            {
                lock (_syncRoot)
                    _sockets.RemoveAll(s => s.Value == stream);
            }
        }

        private static JObject Status(int code, string message)
        {
            return new JObject { ["Response"] = new JObject { ["code"] = code.ToString(), ["message"] = message } };
        }

        private static void Send(Stream stream, int status, JObject body, string session)
        {
            var content = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None));
            var head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 401 ? "Unauthorized" : "Not Found") + "\r\n"
                + "Content-Type: application/json\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n"
                + (session != null ? "bs-session-id: " + session + "\r\n" : string.Empty) + "\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
            stream.Write(content, 0, content.Length);
        }

        private static void TrySend(Stream stream, int opcode, byte[] payload)
        {
            try
            {
                var frame = new List<byte> { (byte)(0x80 | opcode) };
                if (payload.Length < 126)
                    frame.Add((byte)payload.Length);
                else if (payload.Length <= ushort.MaxValue)
                    frame.AddRange(new byte[] { 126, (byte)(payload.Length >> 8), (byte)payload.Length });
                else
                    frame.AddRange(new byte[] { 127 }.Concat(BitConverter.GetBytes((long)payload.Length).Reverse()));
                frame.AddRange(payload);
                stream.Write(frame.ToArray(), 0, frame.Count);
            }
            catch (Exception)
            {
                // the socket closed
            }
        }

        // One (unfragmented) frame from the client: client frames are masked.
        private static byte[] ReadFrame(Stream stream, out int opcode)
        {
            var head = ReadExactly(stream, 2);
            opcode = head[0] & 0x0F;
            long length = head[1] & 0x7F;
            if (length == 126)
                length = ReadExactly(stream, 2).Aggregate(0L, (v, b) => (v << 8) | b);
            else if (length == 127)
                length = ReadExactly(stream, 8).Aggregate(0L, (v, b) => (v << 8) | b);
            var mask = (head[1] & 0x80) != 0 ? ReadExactly(stream, 4) : new byte[4];
            var payload = ReadExactly(stream, (int)length);
            for (var i = 0; i < payload.Length; i++)
                payload[i] ^= mask[i % 4];
            return payload;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (var b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    throw new EndOfStreamException();
                if (b != '\r')
                    line.Append((char)b);
            }
            return line.ToString();
        }
    }
}
