using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.Network;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.RealTimeFrameProviding;
using Gardalor.VideoAnalyticsServer;
using GardalorServer;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // The video analytics server's side of 081. The web-socket frame serializer (081 RawFrameSerializer.cs, the class
    // WebSocketRawFrameSerializer) that the analytics pipe sends a channel's frames with: header, the wrapper through the
    // common BinarySerializer, the frame's bytes apart, the camera id; read back as the receiving side does. The analytics
    // pipe of a channel against the running main server's web-socket connection (MainWebSocketConnection over
    // WebSocketController, at webapi/ws on its web-socket port). The web-socket command "CreateVideoAnalyticsServerCamera"
    // (ConnectionModule, through the command processors' registry as the connection calls it: Mono's listener takes no
    // web sockets), answered by the running main server: only an analytics server takes a camera, only for a user the
    // balancer (RemoteVideoAnalyticsServerProvider) lets in; the camera is saved in the configuration store for the
    // connection's life.
    public class VideoAnalyticsServerTests
    {
        [Fact]
        public void FrameSerializedIsReadBackWithItsCameraBytesAndPlace()
        {
            var bytes = new byte[] { 9, 0, 0, 0, 1, 0x65, 1, 2, 3, 4, 8 };
            var frame = new RawH264IFrame(new ByteArrayReference(bytes).CreateSubReferencedBytes(1, 9)) { TimeStamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            var wrapper = new RawFrameWrapper(frame) { Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 7 } };
            var cameraId = Guid.NewGuid();

            var data = WebSocketRawFrameSerializer.Serialize(wrapper, cameraId);
            var read = WebSocketRawFrameSerializer.Deserialize(data);

            Assert.Equal(cameraId, read.Item1);
            var readFrame = Assert.IsType<RawH264IFrame>(read.Item2);
            Assert.Equal(frame.TimeStamp, readFrame.TimeStamp);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3, 4 }, ((ByteArrayReference)readFrame.UndecodedRefData).ReferencedArray());
        }

        [Fact]
        public void DataWithoutTheFrameHeaderIsRefused()
        {
            var data = WebSocketRawFrameSerializer.Serialize(new RawFrameWrapper(new RawH264PFrame(new ByteArrayReference(new byte[] { 1, 2 }))), Guid.NewGuid());
            data[0] = 0;
            Assert.Throws<Exception>(() => WebSocketRawFrameSerializer.Deserialize(data));
        }

        [Fact]
        public void ALengthBeyondTheDataIsRefused()
        {
            var data = WebSocketRawFrameSerializer.Serialize(new RawFrameWrapper(new RawH264PFrame(new ByteArrayReference(new byte[] { 1, 2 }))), Guid.NewGuid());
            // The 4-byte length stands before the 2 bytes and the 16-byte camera id.
            BitConverter.GetBytes(1000).CopyTo(data, data.Length - 22);
            Assert.Throws<Exception>(() => WebSocketRawFrameSerializer.Deserialize(data));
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
                Connection = new WebSocketConnection(new WebSocketConnectionInfo(_urls, ServerUpdateTests.Admin), _monitor);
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
            ServerUpdateTests.WithServer((url, services) =>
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
                        var server = new ToTheServersWebSocket(new ServerUrls("http://127.0.0.1:" + WebSocketConnectionTests.WebSocketPort(services) + "/"), monitor);
                        var pipe = new AbstractCommandPipe(live, server, new Sink(), new CoreEventsDistributor());
                        Assert.True(pipe.StartAsync().Wait(WebSocketConnectionTests.Wait));
                        Assert.True(server.Subscribed.Task.Wait(WebSocketConnectionTests.Wait));
                        Assert.Equal(server.Subscription.RequestId, server.Subscribed.Task.Result.RequestId);
                        Assert.Equal(MessageCode.Ok, server.Subscribed.Task.Result.MessageCode);
                        Assert.True(server.Connection.IsConnected);

                        Assert.True(pipe.StopAsync().Wait(WebSocketConnectionTests.Wait));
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

        private sealed class Connection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            public WebSocketCloseStatus? Closed;
            private readonly AuthInfo _auth;
            public Connection(AuthInfo auth) { _auth = auth; }
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return _auth; }
            public Task SendResponseAsync(CommandResponse response) { lock (Sent) Sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { Closed = closeStatus; return Task.CompletedTask; }
        }

        private static CommandResponse Create(IServiceLocator services, Connection connection, Guid camera, Action<CommandProcessorRegistry> whileOpen = null, bool withStream = true)
        {
            var processors = new CommandProcessorRegistry(services.Resolve<ICommandProcessorsFactory>());
            var requestId = Guid.NewGuid();
            var cameraInfo = new
            {
                cameraId = camera,
                analyzeTemp = 5,
                analystsSettings = new Dictionary<Guid, byte[]>(),
                attachedAnalystsForEditing = new List<Guid>(),
                streamSettings = withStream ? new SubStreamParameters(StreamTypes.Main) { LiveFrameRate = 12 } : null,
            };
            try
            {
                processors.ProcessCommand(CommandType.CreateVideoAnalyticsServerCamera, connection).ProcessCommandAsync(
                    Newtonsoft.Json.JsonConvert.SerializeObject(new { requestId, commandType = (int)CommandType.CreateVideoAnalyticsServerCamera, cameraInfo })).Wait();
                whileOpen?.Invoke(processors);
            }
            finally
            {
                processors.ShutdownAsync().Wait();
            }
            var answer = Assert.Single(connection.Sent);
            Assert.Equal(CommandType.CreateVideoAnalyticsServerCamera, answer.CommandType);
            return answer;
        }

        private static CommonConfig Stored(IServiceLocator services)
        {
            return services.Resolve<ICommonConfigReader>().GetCommonConfig();
        }

        [Fact]
        public void AnAnalyticsServerTakesAnAuthorizedUsersCameraForTheConnectionsLife()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var server = config.GetServer(services.Resolve<ISingleServerConfigReader>().TryGetServerId());
                var camera = Guid.NewGuid();
                var previous = NetworkProtocolProvider.GetClientInitArgs();
                try
                {
                    // This server is no analytics server: the command is refused and the connection closed.
                    var archiveServer = new Connection(ServerUpdateTests.Admin);
                    Assert.Equal(MessageCode.Error, Create(services, archiveServer, camera).MessageCode);
                    Assert.Equal(WebSocketCloseStatus.InvalidMessageType, archiveServer.Closed);

                    // The configuration names this server an analytics server; its users' groups are listed.
                    server.VideoAnalyticsServer = true;
                    config.AddUserGroup(config.GetUserByName("admin").Group);
                    // The balancer lets in no one the configuration does not know.
                    var stranger = new Connection(AuthInfo.CreateFromStrings("nobody", MD5Helper.MD5Hash("pass")));
                    Assert.Equal(MessageCode.Error, Create(services, stranger, camera).MessageCode);
                    Assert.Equal(WebSocketCloseStatus.PolicyViolation, stranger.Closed);
                    Assert.False(Stored(services).ChannelsConfig.HasSecChannel(camera));

                    // The server saves the camera in the store with the credentials it runs with.
                    NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs("127.0.0.1", new Uri(url).Port, NetworkProtocol.Http, ServerUpdateTests.Admin, Guid.Empty));
                    // A camera with no stream to analyse is answered with the error; the connection stays open.
                    var noStream = new Connection(ServerUpdateTests.Admin);
                    Assert.Equal(MessageCode.Error, Create(services, noStream, camera, withStream: false).MessageCode);
                    Assert.Null(noStream.Closed);
                    Assert.False(Stored(services).ChannelsConfig.HasSecChannel(camera));
                    var admin = new Connection(ServerUpdateTests.Admin);
                    SecChannel created = null;
                    var answer = Create(services, admin, camera, processors => created = Stored(services).ChannelsConfig.GetChannel(camera));
                    Assert.Equal(MessageCode.Ok, answer.MessageCode);
                    Assert.Null(admin.Closed);
                    Assert.NotNull(created);
                    Assert.Equal(5, created.AnalyzeTemp);
                    Assert.Equal(12, created.MainStreamSettings.LiveFrameRate);
                    // The connection's end takes the camera out of the store again.
                    Assert.False(Stored(services).ChannelsConfig.HasSecChannel(camera));
                }
                finally
                {
                    NetworkProtocolProvider.SetClientInitArgs(previous);
                }
            });
        }
    }
}
