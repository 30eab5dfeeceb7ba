using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// The web socket to the cloud's signal server (<c>SignalServerConnection</c>): it signs in with the account's Basic
    /// credentials, hands each message to the received handler and a close it did not ask for to the closed handler.
    /// </summary>
    public class WebSocketSignalClient : IDisposable
    {
        private readonly Uri _uri;
        private readonly string _login;
        private readonly string _password;
        private readonly TimeSpan _keepAliveInterval;
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly CancellationTokenSource _receiving = new CancellationTokenSource();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private Action<byte[]> _onReceived;
        private Action<WebSocketCloseStatusExtension> _onClosed;
        private volatile bool _closing;

        public WebSocketSignalClient(string url, string login, string password, uint keepAliveSeconds)
        {
            var builder = new UriBuilder(url);
            if (builder.Scheme == Uri.UriSchemeHttp)
                builder.Scheme = "ws";
            else if (builder.Scheme == Uri.UriSchemeHttps)
                builder.Scheme = "wss";
            _uri = builder.Uri;
            _login = login;
            _password = password;
            _keepAliveInterval = TimeSpan.FromSeconds(keepAliveSeconds);
        }

        public void SetOnReceivedHandler(Action<byte[]> handler)
        {
            _onReceived = handler;
        }

        public void SetOnConnectionClosedHandler(Action<WebSocketCloseStatusExtension> handler)
        {
            _onClosed = handler;
        }

        public async Task ConnectAsync()
        {
            try
            {
                _socket.Options.KeepAliveInterval = _keepAliveInterval;
                _socket.Options.SetRequestHeader("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_login + ":" + _password)));
            }
            catch (PlatformNotSupportedException e)
            {
                throw new ClientWebSocketUnsupportedException(e);
            }
            await _socket.ConnectAsync(_uri, CancellationToken.None);
            var thread = new Thread(() => ReceiveLoop().Wait()) { IsBackground = true, Name = "WebSocketSignalClient " + _uri };
            thread.Start();
        }

        public async Task SendBinaryAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            await _sendLock.WaitAsync();
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>Sends bytes as one binary message (WebSocketConnection's frames).</summary>
        public Task SendAsync(byte[] data)
        {
            return Send(new ArraySegment<byte>(data), WebSocketMessageType.Binary);
        }

        /// <summary>Sends text as one text message (WebSocketConnection's JSON commands).</summary>
        public Task SendAsync(string text)
        {
            return Send(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text);
        }

        private async Task Send(ArraySegment<byte> data, WebSocketMessageType type)
        {
            await _sendLock.WaitAsync();
            try
            {
                await _socket.SendAsync(data, type, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>Closes the socket; the closed handler is not told of a close asked for here.</summary>
        public async Task CloseConnectionAsync()
        {
            _closing = true;
            if (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseReceived)
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
        }

        public void Dispose()
        {
            _closing = true;
            _receiving.Cancel();
            _socket.Dispose();
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[64 * 1024];
            var status = WebSocketCloseStatusExtension.InternalServerError;
            try
            {
                while (true)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _receiving.Token);
                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                status = (WebSocketCloseStatusExtension)(int)(result.CloseStatus ?? WebSocketCloseStatus.Empty);
                                return;
                            }
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        _onReceived?.Invoke(message.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                // A dropped socket reads as the server's failure, as WebSocketConnection takes a failed connect.
            }
            finally
            {
                if (!_closing)
                    _onClosed?.Invoke(status);
            }
        }
    }

    /// <summary>This system's web sockets cannot be used (<c>ClientWebSocket</c> is not supported).</summary>
    [Serializable]
    public class ClientWebSocketUnsupportedException : Exception
    {
        public ClientWebSocketUnsupportedException(Exception inner) : base("Client web sockets are not supported", inner)
        {
        }
    }
}
