// Stand-in for .NET Framework's server web sockets (HttpListenerContext.AcceptWebSocketAsync and its RFC 6455 framing), which Mono does not implement: a TCP endpoint that upgrades HTTP requests on one path and frames the messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Accepts web-socket clients on a port: the HTTP upgrade request for the path is answered 101 and the connection is
/// handed on; any other request is answered 404 (another path) or 400 (no upgrade) and closed.
/// </summary>
public sealed class WebSocketServerEndpoint : IDisposable
{
    private const string Guid6455 = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
    private readonly TcpListener _listener;
    private readonly string _path;
    private readonly Func<IPluginContext, Task> _onConnection;
    private volatile bool _stopped;

    public WebSocketServerEndpoint(IPAddress address, int port, string path, Func<IPluginContext, Task> onConnection)
    {
        _listener = new TcpListener(address, port);
        _path = path;
        _onConnection = onConnection;
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        Task.Run(AcceptLoop);
    }

    public void Dispose()
    {
        _stopped = true;
        _listener.Stop();
    }

    private async Task AcceptLoop()
    {
        while (!_stopped)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            var _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                var requestLine = ReadLine(stream);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                {
                    var colon = line.IndexOf(':');
                    if (colon > 0)
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                var parts = (requestLine ?? string.Empty).Split(' ');
                var path = parts.Length > 1 ? parts[1].Split('?')[0].TrimEnd('/') : string.Empty;
                string key;
                if (!string.Equals(path, _path, StringComparison.OrdinalIgnoreCase))
                {
                    Answer(stream, "404 Not Found");
                    return;
                }
                if (!headers.TryGetValue("Sec-WebSocket-Key", out key)
                    || !headers.TryGetValue("Upgrade", out var upgrade) || !upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase))
                {
                    Answer(stream, "400 Bad Request");
                    return;
                }
                string accept;
                using (var sha1 = SHA1.Create())
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + Guid6455)));
                var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                stream.Write(response, 0, response.Length);

                var context = new Session((IPEndPoint)client.Client.RemoteEndPoint, headers, new ServerWebSocket(stream));
                await _onConnection(context);
            }
            catch (Exception)
            {
            }
        }
    }

    private static void Answer(Stream stream, string status)
    {
        var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
        stream.Write(bytes, 0, bytes.Length);
    }

    private static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        int b;
        while ((b = stream.ReadByte()) >= 0 && b != '\n')
        {
            if (b != '\r')
                line.Append((char)b);
            if (line.Length > 8192)
                throw new IOException("header line too long");
        }
        return b < 0 && line.Length == 0 ? null : line.ToString();
    }

    private sealed class Session : IPluginContext
    {
        private readonly ServerWebSocket _socket;

        public Session(IPEndPoint remote, IReadOnlyDictionary<string, string> headers, ServerWebSocket socket)
        {
            Client = new ClientConnection(remote, 0, Guid.Empty, ClientType.Unspecified, Guid.Empty);
            Headers = headers;
            _socket = socket;
        }

        public bool IsEnabled => true;

        public IReadOnlyDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public ClientConnection Host => Client;

        public bool IsSecure => false;

        public ClientConnection Client { get; }

        public IReadOnlyDictionary<string, string> Headers { get; }

        public Task ExecuteAsync(Func<IWebSocketConnection, Task> action)
        {
            return action(_socket);
        }
    }

    /// <summary>
    /// The server end of one web socket (RFC 6455): client frames arrive masked, the server's go out unmasked; a ping
    /// is answered with a pong, a close with a close.
    /// </summary>
    private sealed class ServerWebSocket : IWebSocketConnection
    {
        private readonly Stream _stream;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private long _frameLeft;
        private byte[] _mask;
        private long _frameRead;
        private bool _frameFin;
        private WebSocketMessageType _messageType;
        private bool _sending;
        private bool _closeSent;

        public ServerWebSocket(Stream stream)
        {
            _stream = stream;
        }

        public WebSocketCloseStatus? CloseStatus { get; private set; }

        public string CloseStatusDescription { get; private set; }

        public async Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            while (_frameLeft == 0)
            {
                var head = await ReadExactly(2, cancellationToken);
                var fin = (head[0] & 0x80) != 0;
                var opcode = head[0] & 0x0F;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    var l = await ReadExactly(2, cancellationToken);
                    length = (l[0] << 8) | l[1];
                }
                else if (length == 127)
                {
                    var l = await ReadExactly(8, cancellationToken);
                    length = 0;
                    foreach (var b in l)
                        length = (length << 8) | b;
                }
                var mask = (head[1] & 0x80) != 0 ? await ReadExactly(4, cancellationToken) : null;
                if (opcode >= 8)
                {
                    var payload = Unmask(await ReadExactly((int)length, cancellationToken), mask, 0);
                    if (opcode == 9)
                        await WriteFrame(0x8A, new ArraySegment<byte>(payload), cancellationToken);
                    else if (opcode == 8)
                    {
                        CloseStatus = payload.Length >= 2 ? (WebSocketCloseStatus)((payload[0] << 8) | payload[1]) : WebSocketCloseStatus.Empty;
                        CloseStatusDescription = payload.Length > 2 ? Encoding.UTF8.GetString(payload, 2, payload.Length - 2) : string.Empty;
                        return new WebSocketReceiveResult(0, WebSocketMessageType.Close, true, CloseStatus, CloseStatusDescription);
                    }
                    continue;
                }
                if (opcode == 1)
                    _messageType = WebSocketMessageType.Text;
                else if (opcode == 2)
                    _messageType = WebSocketMessageType.Binary;
                _frameFin = fin;
                _mask = mask;
                _frameRead = 0;
                _frameLeft = length;
                if (length == 0)
                {
                    if (fin)
                        return new WebSocketReceiveResult(0, _messageType, true);
                }
            }

            var count = (int)Math.Min(buffer.Count, _frameLeft);
            var read = await _stream.ReadAsync(buffer.Array, buffer.Offset, count, cancellationToken);
            if (read == 0)
                throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely);
            if (_mask != null)
                for (var i = 0; i < read; i++)
                    buffer.Array[buffer.Offset + i] ^= _mask[(_frameRead + i) % 4];
            _frameRead += read;
            _frameLeft -= read;
            return new WebSocketReceiveResult(read, _messageType, _frameFin && _frameLeft == 0);
        }

        public Task SendMessageAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
        {
            var opcode = _sending ? 0 : messageType == WebSocketMessageType.Text ? 1 : 2;
            _sending = !endOfMessage;
            return WriteFrame((byte)((endOfMessage ? 0x80 : 0) | opcode), buffer, cancellationToken);
        }

        public Task SendAsync(ArraySegment<byte> textBuffer, bool endOfMessage, CancellationToken cancellationToken)
        {
            return SendMessageAsync(textBuffer, WebSocketMessageType.Text, endOfMessage, cancellationToken);
        }

        public Task SendChunkAsync(ArraySegment<byte> binaryBuffer, bool endOfMessage, CancellationToken cancellationToken)
        {
            return SendMessageAsync(binaryBuffer, WebSocketMessageType.Binary, endOfMessage, cancellationToken);
        }

        public async Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
        {
            if (_closeSent)
                return;
            _closeSent = true;
            var text = Encoding.UTF8.GetBytes(statusDescription ?? string.Empty);
            var payload = new byte[2 + text.Length];
            payload[0] = (byte)((int)closeStatus >> 8);
            payload[1] = (byte)closeStatus;
            Buffer.BlockCopy(text, 0, payload, 2, text.Length);
            if (CloseStatus == null)
            {
                CloseStatus = closeStatus;
                CloseStatusDescription = statusDescription;
            }
            try
            {
                await WriteFrame(0x88, new ArraySegment<byte>(payload), cancellationToken);
            }
            finally
            {
                _stream.Close();
            }
        }

        private async Task WriteFrame(byte first, ArraySegment<byte> payload, CancellationToken cancellationToken)
        {
            var header = new List<byte> { first };
            if (payload.Count < 126)
                header.Add((byte)payload.Count);
            else if (payload.Count <= ushort.MaxValue)
                header.AddRange(new[] { (byte)126, (byte)(payload.Count >> 8), (byte)payload.Count });
            else
            {
                header.Add(127);
                for (var shift = 56; shift >= 0; shift -= 8)
                    header.Add((byte)((long)payload.Count >> shift));
            }
            await _sendLock.WaitAsync(cancellationToken);
            try
            {
                await _stream.WriteAsync(header.ToArray(), 0, header.Count, cancellationToken);
                await _stream.WriteAsync(payload.Array, payload.Offset, payload.Count, cancellationToken);
            }
            catch (IOException e)
            {
                throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely, e);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async Task<byte[]> ReadExactly(int count, CancellationToken cancellationToken)
        {
            var bytes = new byte[count];
            var done = 0;
            while (done < count)
            {
                var read = await _stream.ReadAsync(bytes, done, count - done, cancellationToken);
                if (read == 0)
                    throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely);
                done += read;
            }
            return bytes;
        }

        private static byte[] Unmask(byte[] payload, byte[] mask, long offset)
        {
            if (mask != null)
                for (var i = 0; i < payload.Length; i++)
                    payload[i] ^= mask[(offset + i) % 4];
            return payload;
        }
    }
}
