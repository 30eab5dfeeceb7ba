using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.Watchdog;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.Network.WebSockets;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using GardalorServer;
using Tracking.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // The web-socket commands as the ConnectionModule registers them, on the running main server (no licence key) or
    // the server's request manager started on 127.0.0.1 (Mono's listener takes no web sockets, so each command goes
    // through the command processors' registry as the connection hands it): a client's keep-alive reaches the
    // KeepAliveCommandProcessor and is acknowledged with its request id; a plug-in command for a channel the server
    // does not analyse is answered with an error; media streams are started, stopped and reported as the connection
    // allows; a command no processor serves is refused and the error message crosses the wire; and a signed-in user's
    // subscription to a live channel's events (SubscribeEventsCommandProcessor/UnsubscribeEventsCommandProcessor over
    // EventSenderCommandProcessorService) brings each event raised on the channel to the connection as its DTO, in the
    // plug-ins' DTO format, until it unsubscribes; an unknown subscriber is answered with an error.
    [Collection("Environment.ExitCode")]
    public class WebSocketCommandsTests
    {
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            // The clients connected (ClientConnectionsService, which the keep-alive tells the client's user) read
            // this server's id from its single-server configuration, registered as SingleServerConfigModule does.
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(SingleServerConfigModule.CreateSingleServerModifier(true));
            }
        }

        private sealed class App : IChannelEvents
        {
            public IServiceLocator Locator;
            public void Construct(IServiceLocator serviceLocator) { Locator = serviceLocator; }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { }
        }

        private sealed class Connection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return AuthInfo.CreateFromStrings("root", ""); }
            public Task SendResponseAsync(CommandResponse response) { Sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { return Task.CompletedTask; }
        }

        [Fact]
        public void AKeepAliveCommandIsAcknowledgedWithItsRequestId()
        {
            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var connection = new Connection();
            var requestId = Guid.NewGuid();
            try
            {
                var processors = app.Locator.Resolve<ICommandProcessor>();
                try
                {
                    processors.ProcessCommand(CommandType.KeepAlive, connection)
                        .ProcessCommandAsync("{\"requestId\":\"" + requestId + "\",\"commandType\":3}").Wait();
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }
            }
            finally
            {
                run.Stop();
            }

            var ack = Assert.Single(connection.Sent);
            Assert.Equal(requestId, ack.RequestId);
            Assert.Equal(CommandType.KeepAlive, ack.CommandType);
            Assert.Equal(MessageCode.Ack, ack.MessageCode);
        }

        sealed class SocketConnection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            private readonly AuthInfo _auth;
            public SocketConnection(AuthInfo auth) { _auth = auth; }
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return _auth; }
            public System.Threading.Tasks.Task SendResponseAsync(CommandResponse response) { lock (Sent) Sent.Add(response); return System.Threading.Tasks.Task.CompletedTask; }
            public System.Threading.Tasks.Task CloseConnectionAsync(System.Net.WebSockets.WebSocketCloseStatus closeStatus, string statusDescription) { return System.Threading.Tasks.Task.CompletedTask; }
        }

        static string Command(Guid requestId, CommandType type, object parameters)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { requestId, commandType = (int)type, parameters });
        }

        // A web-socket client's plug-in command (ConnectionModule, through the command processors' registry): a command
        // for a channel the server does not analyse is answered with an error under the command's request id.
        [Fact]
        public void AWebSocketPluginCommandForAChannelNotAnalysedIsAnsweredWithAnError()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var processors = services.Resolve<ICommandProcessor>();
                var admin = new SocketConnection(ServerUpdateTests.Admin);
                var request = Guid.NewGuid();
                var command = new { pluginId = Guid.NewGuid(), channelIds = new[] { Guid.NewGuid() }, objectBytes = BinarySerializer.Serialize("cmd") };
                try
                {
                    processors.ProcessCommand(CommandType.ExecutePluginCommand, admin)
                        .ProcessCommandAsync(Newtonsoft.Json.JsonConvert.SerializeObject(new { requestId = request, commandType = (int)CommandType.ExecutePluginCommand, pluginCommand = command })).Wait();
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }
                var answer = Assert.Single(admin.Sent);
                Assert.Equal(request, answer.RequestId);
                Assert.Equal(MessageCode.Error, answer.MessageCode);
            });
        }

        // A web-socket client's media streams (ConnectionModule, through the command processors' registry as the
        // connection calls it: Mono's listener takes no web sockets): a channel the user may not watch is refused, a
        // stream is started once (read from this server's own "mobile" request) and stopped by its request id, and a
        // report of what the client took is answered with the connection's state.
        [Fact]
        public void MediaStreamCommandsStartStopAndReportAsTheConnectionAllows()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var camera = Guid.NewGuid();
                var bindings = new ChannelBindings();
                bindings.ForbidRealTimeForGroup(config.GetUserByName("viewer").Group);
                config.ChannelsBindings[camera] = bindings;
                var start = new
                {
                    cameraId = camera,
                    displayParameters = new { fps = 25, width = 640, height = 480, isFullScreen = false },
                    videoStreamParameters = new { streamType = "main", streamFormat = "Jpeg" },
                };
                // Each connection has its own command processors' registry.
                var processors = services.Resolve<ICommandProcessor>();
                var viewerProcessors = new CommandProcessorRegistry(services.Resolve<ICommandProcessorsFactory>());
                var admin = new SocketConnection(ServerUpdateTests.Admin);
                var viewer = new SocketConnection(ServerUpdateTests.Viewer);
                var stream = Guid.NewGuid();
                try
                {
                    viewerProcessors.ProcessCommand(CommandType.StartMediaStream, viewer).ProcessCommandAsync(Command(Guid.NewGuid(), CommandType.StartMediaStream, start)).Wait();
                    var starting = processors.ProcessCommand(CommandType.StartMediaStream, admin);
                    starting.ProcessCommandAsync(Command(stream, CommandType.StartMediaStream, start)).Wait();
                    Assert.Empty(admin.Sent);
                    starting.ProcessCommandAsync(Command(stream, CommandType.StartMediaStream, start)).Wait();
                    processors.ProcessCommand(CommandType.StopMediaStreams, admin)
                        .ProcessCommandAsync(Command(Guid.NewGuid(), CommandType.StopMediaStreams, new { requestIdsToStop = new[] { stream } })).Wait();
                    processors.ProcessCommand(CommandType.ReceivedMessagesReport, admin)
                        .ProcessCommandAsync(Command(Guid.NewGuid(), CommandType.ReceivedMessagesReport, new { kilobytesReceived = 10 })).Wait();
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                    viewerProcessors.ShutdownAsync().Wait();
                }

                Assert.Equal(MessageCode.Error, Assert.Single(viewer.Sent).MessageCode);
                Assert.Equal(3, admin.Sent.Count);
                Assert.Equal(MessageCode.Error, admin.Sent[0].MessageCode);
                var stopped = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(admin.Sent[1].Payload));
                Assert.Equal(stream, Assert.Single(stopped["successfullyStoppedStreams"]).ToObject<Guid>());
                Assert.Equal(MessageCode.DataAndExecutionResult, admin.Sent[2].MessageCode);
                var report = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(admin.Sent[2].Payload));
                Assert.Equal(ConnectionOverloadStatus.Normal, report["connectionOverloadStatus"].ToObject<ConnectionOverloadStatus>());
            });
        }

        // The web-socket message layer as the ConnectionModule registers it: a command that no registered
        // processor serves is refused by the command processors' registry, and the error message the server then sends crosses the wire
        // (64-byte header, JSON payload) with the command's request id and type.
        [Fact]
        public void AnUnservedWebSocketCommandIsRefusedAndItsErrorMessageCrossesTheWire()
        {
            var app = new ClientServerRequestsTests.App(ClientServerRequestsTests.FreePort());
            var run = CameraServiceFactory.RunService<ClientServerRequestsTests.RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            CommandResponse message;
            byte[] bytes;
            var command = new BaseClientCommand { RequestId = Guid.NewGuid(), CommandType = CommandType.KeepAlive };
            try
            {
                var processors = app.Locator.Resolve<ICommandProcessor>();
                Assert.Throws<CommandProcessorNotFoundException>(() => processors.ProcessCommand(CommandType.DebugResources, null));

                bytes = WebSocketMessageSerializer.Serialize(app.Locator.Resolve<CommandResponseFactory>().CreateErrorMessage("unknown command", command));
                message = WebSocketMessageSerializer.Deserialize(bytes);
            }
            finally
            {
                run.Stop();
            }

            Assert.Equal(64 + message.PayloadLength, bytes.Length);
            Assert.Equal(command.RequestId, message.RequestId);
            Assert.Equal(CommandType.KeepAlive, message.CommandType);
            Assert.Equal(MessageCode.Error, message.MessageCode);
            Assert.Equal("{\"error\":{\"message\":\"unknown command\",\"reason\":0}}", Encoding.UTF8.GetString(message.Payload));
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

        sealed class OperatorConnection : ConnectionController
        {
            private readonly List<CommandResponse> _sent = new List<CommandResponse>();
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass")); }
            public Task SendResponseAsync(CommandResponse response) { lock (_sent) _sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { return Task.CompletedTask; }

            public List<CommandResponse> Sent(Guid requestId)
            {
                lock (_sent)
                    return _sent.Where(r => r.RequestId == requestId).ToList();
            }

            public CommandResponse WaitFor(Func<CommandResponse, bool> match)
            {
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (DateTime.UtcNow < deadline)
                {
                    lock (_sent)
                    {
                        var found = _sent.FirstOrDefault(match);
                        if (found != null)
                            return found;
                    }
                    Thread.Sleep(50);
                }
                return null;
            }
        }

        static string Text(CommandResponse response) => response.Payload == null ? "" : Encoding.UTF8.GetString(response.Payload);

        static string Subscribe(Guid requestId, Guid cameraId) =>
            "{\"requestId\":\"" + requestId + "\",\"commandType\":4,\"parameters\":{\"cameraId\":\"" + cameraId + "\",\"eventFormat\":1}}";

        static string Unsubscribe(Guid requestId) => "{\"requestId\":\"" + requestId + "\",\"commandType\":5}";

        [Fact]
        public void ASubscribedChannelsEventReachesTheConnectionUntilItUnsubscribes()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            ICommandProcessor processors = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) => new Camera();
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType); // 089's plug-in registers its counters' DTO
                channel = new SecChannel { Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) };
                var common = run.Services.Resolve<ICommonConfigController>().GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                common.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                channels.StartRtChannel(channel.Id);
                var receiver = Assert.IsType<ServerEventReceiver>(channels.GetRealTimeCameraChannel(channel.Id).EventReceiver);

                var connection = new OperatorConnection();
                processors = run.Services.Resolve<ICommandProcessor>();
                var subscriber = Guid.NewGuid();
                processors.ProcessCommand(CommandType.SubscribeEvents, connection).ProcessCommandAsync(Subscribe(subscriber, channel.Id)).Wait();
                var subscribed = Assert.Single(connection.Sent(subscriber));
                Assert.Equal(MessageCode.Ok, subscribed.MessageCode);

                receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.Id, new CountersUpdatedEvent(7, 3), null, EventCategories.None));
                var evt = connection.WaitFor(r => r.RequestId == subscriber && r.MessageCode == MessageCode.Success);
                Assert.NotNull(evt);
                Assert.Equal(CommandType.SubscribeEvents, evt.CommandType);
                Assert.Contains("CountersUpdatedEvent", Text(evt));

                processors.ProcessCommand(CommandType.UnsubscribeEvents, connection).ProcessCommandAsync(Unsubscribe(subscriber)).Wait();
                Assert.Equal(MessageCode.Ok, connection.Sent(subscriber).Last().MessageCode);

                // A second subscriber's event shows the channel's events still flow; the first one gets none of it.
                var second = Guid.NewGuid();
                processors.ProcessCommand(CommandType.SubscribeEvents, connection).ProcessCommandAsync(Subscribe(second, channel.Id)).Wait();
                receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.Id, new CountersUpdatedEvent(8, 4), null, EventCategories.None));
                Assert.NotNull(connection.WaitFor(r => r.RequestId == second && r.MessageCode == MessageCode.Success));
                Assert.Equal(1, connection.Sent(subscriber).Count(r => r.MessageCode == MessageCode.Success));

                // Unsubscribing a subscriber that is not there is answered with an error.
                var unknown = Guid.NewGuid();
                processors.ProcessCommand(CommandType.UnsubscribeEvents, connection).ProcessCommandAsync(Unsubscribe(unknown)).Wait();
                var error = Assert.Single(connection.Sent(unknown));
                Assert.Equal(MessageCode.Error, error.MessageCode);
                Assert.Contains("Events subscriber not found.", Text(error));
            }
            finally
            {
                if (processors != null)
                    processors.ShutdownAsync().Wait();
                if (channels != null && channel != null)
                    channels.RemoveRtChannel(channel.Id);
                if (channel != null)
                    run.Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(channel.Id);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
