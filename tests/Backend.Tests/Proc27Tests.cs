using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.VideoAnalyticsServer;
using GardalorServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // Part proc27 (issue 27): 081's web-socket connection (MainWebSocketConnection over WebSocketController), served by
    // the running main server at webapi/ws on its web-socket port (MainWebSocketHost, started with the client server):
    // a client signs in with its first message, then its commands reach the command processors ConnectionModule
    // registers; a failed sign-in, or binary data before one, ends the connection.
    [Collection("Environment.ExitCode")]
    public class Proc27Tests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        // The web socket host starts just after the HTTP listener whose answer ends ServerRuns.WaitForStart.
        private static int WebSocketPort(IServiceLocator services)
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
            ClientServerProcsTests.WithServer((url, services) =>
            {
                using (var socket = Connect(services))
                {
                    var signIn = SignIn(ClientServerProcsTests.Viewer);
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
            ClientServerProcsTests.WithServer((url, services) =>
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
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var wsUrl = new ServerUrls("http://127.0.0.1:" + WebSocketPort(services) + "/");
                using (var monitor = new ServersUrlAvailabilityMonitor())
                {
                    using (var connection = new WebSocketConnection(new WebSocketConnectionInfo(wsUrl, ClientServerProcsTests.Viewer), monitor))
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

        sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        // The analytics server the pipe is sent to: the running server's own web socket (the connectors that find a
        // configured analytics server are out); its subscription is the real "SubscribeEvents" command.
        sealed class ToTheServersWebSocket : IVideoAnalyticsConnector
        {
            private readonly ServerUrls _urls;
            private readonly IClientHost _monitor;
            public WebSocketConnection Connection;
            public BaseClientCommand Subscription;
            public readonly TaskCompletionSource<CommandResponse> Subscribed = new TaskCompletionSource<CommandResponse>();
            public ToTheServersWebSocket(ServerUrls urls, IClientHost monitor) { _urls = urls; _monitor = monitor; }
            public Task<WebSocketConnection> CreateConnectionAsync(SecChannel secChannel)
            {
                Connection = new WebSocketConnection(new WebSocketConnectionInfo(_urls, ClientServerProcsTests.Admin), _monitor);
                return Task.FromResult(Connection);
            }
            public async Task SubscribeOnVideoAnalyticsServerEventsAsync(WebSocketConnection connection, SecChannel secChannel, CancellationToken cancellationToken)
            {
                Subscription = ClientCommandFactory.CreateSubscribeEventsCommand(secChannel.Id);
                Subscribed.TrySetResult(await connection.SendCommandAsync(Subscription));
            }
        }

        sealed class Sink : IVideoAnalyticsEventSink
        {
            public void OnVideoAnalyticsEvent(VideoAnalyticsServerEvent serverEvent) { }
        }

        // 081's analytics pipe (AbstractCommandPipe) of a started channel: it connects to the analytics server's web
        // socket (the running server's), signs in, subscribes there to the camera's events; stopped, it disconnects.
        [Fact]
        public void TheAnalyticsPipeConnectsSubscribesAndReportsToItsChannel()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) => new Camera();
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType);
                var channel = new SecChannel { Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) };
                var common = services.Resolve<ICommonConfigController>().GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                var channels = (RealTimeChannelManager)services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                channels.StartRtChannel(channel.Id);
                try
                {
                    var live = channels.GetRealTimeCameraChannel(channel.Id);
                    using (var monitor = new ServersUrlAvailabilityMonitor())
                    {
                        var server = new ToTheServersWebSocket(new ServerUrls("http://127.0.0.1:" + WebSocketPort(services) + "/"), monitor);
                        var pipe = new AbstractCommandPipe(live, server, new Sink(), new CoreEventsDistributor());
                        Assert.True(pipe.StartAsync().Wait(Wait));
                        Assert.True(server.Subscribed.Task.Wait(Wait));
                        Assert.Equal(server.Subscription.RequestId, server.Subscribed.Task.Result.RequestId);
                        Assert.Equal(MessageCode.Ok, server.Subscribed.Task.Result.MessageCode);
                        Assert.True(server.Connection.IsConnected);

                        Assert.True(pipe.StopAsync().Wait(Wait));
                        Assert.False(server.Connection.IsConnected);
                    }
                }
                finally
                {
                    channels.RemoveRtChannel(channel.Id);
                    common.ChannelsConfig.RemoveSecChannel(channel.Id);
                }
            });
        }
    }
}
