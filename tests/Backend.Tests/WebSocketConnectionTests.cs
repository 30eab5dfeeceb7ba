using System;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ServerUpdate;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Gardalor.VideoAnalyticsServer;
using GardalorServer;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // 081's web-socket connection (MainWebSocketConnection over WebSocketController), served by the running main server
    // at webapi/ws on its web-socket port (MainWebSocketHost, started with the client server): a client signs in with
    // its first message, then its commands reach the command processors ConnectionModule registers; a failed sign-in,
    // or binary data before one, ends the connection. The client side: 081's WebSocketConnection against the running
    // server's web socket, and the web-socket addresses of other servers.
    [Collection("Environment.ExitCode")]
    public class WebSocketConnectionTests
    {
        internal static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        // The web socket host starts just after the HTTP listener whose answer ends ServerRuns.WaitForStart.
        internal static int WebSocketPort(IServiceLocator services)
        {
            var host = services.Resolve<MainWebSocketHost>();
            Assert.True(SpinWait.SpinUntil(() => host.Port > 0, Wait));
            return host.Port;
        }

        private static ClientWebSocket Connect(IServiceLocator services)
        {
            var port = WebSocketPort(services);
            var socket = new ClientWebSocket();
            using (var timeout = new CancellationTokenSource(Wait))
                socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/webapi/ws"), timeout.Token).Wait();
            return socket;
        }

        private static void SendText(ClientWebSocket socket, object command)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(command));
            using (var timeout = new CancellationTokenSource(Wait))
                socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, timeout.Token).Wait();
        }

        // The next message of the server: its answer (null once the server closed the socket).
        private static CommandResponse Receive(ClientWebSocket socket)
        {
            var buffer = new byte[1 << 16];
            var count = 0;
            WebSocketReceiveResult result;
            using (var timeout = new CancellationTokenSource(Wait))
                do
                {
                    result = socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token).Result;
                    count += result.Count;
                }
                while (!result.EndOfMessage);
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            Assert.Equal(WebSocketMessageType.Binary, result.MessageType);
            var data = new byte[count];
            Array.Copy(buffer, data, count);
            return WebSocketMessageSerializer.Deserialize(data);
        }

        private static AuthorizeCommand SignIn(AuthInfo user)
        {
            return new AuthorizeCommand
            {
                RequestId = Guid.NewGuid(),
                CommandType = CommandType.Auth,
                AuthorizeCommandParameters = new AuthorizeParameters { AuthInfo = user, ClientId = Guid.NewGuid(), ClientType = ClientType.Desktop },
            };
        }

        private static string Message(CommandResponse response)
        {
            return JsonConvert.DeserializeObject<ErrorResponse>(Encoding.UTF8.GetString(response.Payload, 0, response.PayloadLength)).ErrorParams.Message;
        }

        [Fact]
        public void ASignedInClientsCommandsAreAnsweredByTheRegisteredProcessors()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                using (var socket = Connect(services))
                {
                    var signIn = SignIn(ServerUpdateTests.Viewer);
                    SendText(socket, signIn);
                    var signedIn = Receive(socket);
                    Assert.Equal(signIn.RequestId, signedIn.RequestId);
                    Assert.Equal(CommandType.Auth, signedIn.CommandType);
                    Assert.Equal(MessageCode.Ok, signedIn.MessageCode);

                    var keepAlive = new BaseClientCommand { RequestId = Guid.NewGuid(), CommandType = CommandType.KeepAlive };
                    SendText(socket, keepAlive);
                    var ack = Receive(socket);
                    Assert.Equal(keepAlive.RequestId, ack.RequestId);
                    Assert.Equal(MessageCode.Ack, ack.MessageCode);

                    var load = new BaseClientCommand { RequestId = Guid.NewGuid(), CommandType = CommandType.Load };
                    SendText(socket, load);
                    var loaded = Receive(socket);
                    Assert.Equal(load.RequestId, loaded.RequestId);
                    Assert.Equal(MessageCode.Ok, loaded.MessageCode);

                    var unserved = new BaseClientCommand { RequestId = Guid.NewGuid(), CommandType = CommandType.DebugResources };
                    SendText(socket, unserved);
                    var refused = Receive(socket);
                    Assert.Equal(unserved.RequestId, refused.RequestId);
                    Assert.Equal(MessageCode.Error, refused.MessageCode);
                    Assert.Equal("unknown command", Message(refused));
                }
            });
        }

        [Fact]
        public void AFailedSignInOrBinaryDataBeforeOneEndsTheConnection()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                using (var socket = Connect(services))
                {
                    var signIn = SignIn(AuthInfo.CreateFromStrings("viewer", MD5Helper.MD5Hash("wrong")));
                    SendText(socket, signIn);
                    var refused = Receive(socket);
                    Assert.Equal(signIn.RequestId, refused.RequestId);
                    Assert.Equal(MessageCode.Error, refused.MessageCode);
                    Assert.Equal("Authorization failed.", Message(refused));
                    Assert.Null(Receive(socket));
                    Assert.Equal(WebSocketCloseStatus.ProtocolError, socket.CloseStatus);
                    Assert.Equal("authorization failed.", socket.CloseStatusDescription);
                }
                using (var socket = Connect(services))
                {
                    using (var timeout = new CancellationTokenSource(Wait))
                        socket.SendAsync(new ArraySegment<byte>(new byte[] { 1, 2, 3, 4, 5 }), WebSocketMessageType.Binary, true, timeout.Token).Wait();
                    Assert.Null(Receive(socket));
                    Assert.Equal(WebSocketCloseStatus.ProtocolError, socket.CloseStatus);
                    Assert.Equal("incorrect authorization command.", socket.CloseStatusDescription);
                }
            });
        }

        // 081's client web-socket connection (WebSocketConnection, the analytics pipe's link) to the running server's
        // web socket: it signs in by its Authorization header, its commands are matched with their answers, a closed
        // connection refuses commands; a refused sign-in drops the link (and its retry stops on disconnect).
        [Fact]
        public void TheClientConnectionSignsInByItsHeaderAndItsCommandsAreAnswered()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var wsUrl = new ServerUrls("http://127.0.0.1:" + WebSocketPort(services) + "/");
                using (var monitor = new ServersUrlAvailabilityMonitor())
                {
                    using (var connection = new WebSocketConnection(new WebSocketConnectionInfo(wsUrl, ServerUpdateTests.Viewer), monitor))
                    {
                        var signedIn = new TaskCompletionSource<CommandResponse>();
                        connection.MessageReceived += message => signedIn.TrySetResult(message);
                        Assert.True(connection.ConnectAsync().Wait(Wait));
                        Assert.True(connection.IsConnected);
                        Assert.True(signedIn.Task.Wait(Wait));
                        Assert.Equal(CommandType.Auth, signedIn.Task.Result.CommandType);
                        Assert.Equal(MessageCode.Ok, signedIn.Task.Result.MessageCode);

                        var keepAlive = ClientCommandFactory.CreateKeepAliveCommand();
                        var sent = connection.SendCommandAsync(keepAlive);
                        Assert.True(sent.Wait(Wait));
                        var ack = sent.Result;
                        Assert.Equal(keepAlive.RequestId, ack.RequestId);
                        Assert.Equal(MessageCode.Ack, ack.MessageCode);

                        Assert.True(connection.DisconnectAsync().Wait(Wait));
                        Assert.False(connection.IsConnected);
                        var closed = Assert.Throws<AggregateException>(() => connection.SendCommandAsync(keepAlive).Wait(Wait));
                        Assert.IsType<WebSocketClosedException>(closed.InnerException);
                    }
                    var wrong = AuthInfo.CreateFromStrings("viewer", MD5Helper.MD5Hash("wrong"));
                    using (var connection = new WebSocketConnection(new WebSocketConnectionInfo(wsUrl, wrong), monitor))
                    {
                        var dropped = new ManualResetEventSlim();
                        connection.Disconnected += () => dropped.Set();
                        Assert.True(connection.ConnectAsync().Wait(Wait));
                        Assert.True(dropped.Wait(Wait));
                        Assert.False(connection.IsConnected);
                        Assert.True(connection.DisconnectAsync().Wait(Wait));
                    }
                }
            });
        }

        // Another server's web-socket address as 081's multi-server connections make it from its HTTP addresses: the
        // same host and port under ws (wss for https) at /webapi/ws; two infos of the same server and user are equal
        // (the URLs compared by value, not by reference).
        [Fact]
        public void AServersWebSocketAddressIsItsHttpAddressUnderTheWebSocketScheme()
        {
            var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
            var info = new WebSocketConnectionInfo(new ServerUrls("http://127.0.0.1:8080", "https://127.0.0.1:8443/"), auth);
            Assert.Equal("ws://127.0.0.1:8080/webapi/ws", info.WebSocketUrls.LocalUrl);
            Assert.Equal("wss://127.0.0.1:8443/webapi/ws", info.WebSocketUrls.ExternalUrl);
            Assert.Equal("ws://127.0.0.1/webapi/ws", new WebSocketConnectionInfo(new ServerUrls("127.0.0.1"), auth).WebSocketUrls.LocalUrl);
            Assert.True(info.Equals(new WebSocketConnectionInfo(new ServerUrls("http://127.0.0.1:8080", "https://127.0.0.1:8443/"), auth)));
            Assert.False(info.Equals(new WebSocketConnectionInfo(new ServerUrls("http://127.0.0.1:8081"), auth)));
            Assert.Throws<ArgumentNullException>(() => new WebSocketConnectionInfo(new ServerUrls((string)null), auth));
        }
    }
}
