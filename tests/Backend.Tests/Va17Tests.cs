using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part va17 (issue 27): 081's web-socket command "CreateVideoAnalyticsServerCamera" (ConnectionModule, through the
    // command processors' registry as the connection calls it: Mono's listener takes no web sockets), answered by the
    // running main server: only an analytics server takes a camera, only for a user the balancer
    // (RemoteVideoAnalyticsServerProvider) lets in; the camera is saved in the configuration store for the connection's life.
    [Collection("Environment.ExitCode")]
    public class Va17Tests
    {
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
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var server = config.GetServer(services.Resolve<ISingleServerConfigReader>().TryGetServerId());
                var camera = Guid.NewGuid();
                var previous = NetworkProtocolProvider.GetClientInitArgs();
                try
                {
                    // This server is no analytics server: the command is refused and the connection closed.
                    var archiveServer = new Connection(ClientServerProcsTests.Admin);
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
                    NetworkProtocolProvider.SetClientInitArgs(new ClientInitArgs("127.0.0.1", new Uri(url).Port, NetworkProtocol.Http, ClientServerProcsTests.Admin, Guid.Empty));
                    // A camera with no stream to analyse is answered with the error; the connection stays open.
                    var noStream = new Connection(ClientServerProcsTests.Admin);
                    Assert.Equal(MessageCode.Error, Create(services, noStream, camera, withStream: false).MessageCode);
                    Assert.Null(noStream.Closed);
                    Assert.False(Stored(services).ChannelsConfig.HasSecChannel(camera));
                    var admin = new Connection(ClientServerProcsTests.Admin);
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
