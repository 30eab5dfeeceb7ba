using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using System.Net;
using System.Text;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets;
using System.Net.Sockets;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ClientServer.Rtsp.Requests;
using Xunit;

namespace Backend.Tests
{
    // The server's raw (HTTP) requests: the ConnectionModule registers the request manager and its
    // processors with the server's run; the manager, started on 127.0.0.1, answers each request with the
    // processor registered for the request's name (web-socket support: Mono's listener takes no web sockets).
    [Collection("Environment.ExitCode")]
    public class ClientServerTests
    {
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly string Url;
            public ClientServerMgr Manager;
            public IServiceLocator Locator;

            public App(int port) { Url = "http://127.0.0.1:" + port + "/"; }

            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator;
                Manager = serviceLocator.Resolve<ClientServerMgr>();
                Manager.Start(Url);
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { Manager.Dispose(); }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static HttpStatusCode Get(string url, out string body)
        {
            try
            {
                using (var client = new WebClient())
                    body = client.DownloadString(url);
                return HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                body = null;
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void RawRequestsOn127001AreAnsweredByTheirRegisteredProcessors()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "clientaccesspolicy.xml", out var policy));
                Assert.Contains("<access-policy>", policy);
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "session_keep_alive?id=1", out var keepAlive));
                Assert.Equal("", keepAlive);
                Assert.Equal(HttpStatusCode.NotFound, Get(app.Url + "nosuchrequest", out _));
                // The answer's format is the one the query asks for, XML when it asks none.
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "websocketsupport?responsetype=json", out var json));
                Assert.Equal("{\r\n  \"IsWebSocketSupported\": false\r\n}".Replace("\r\n", Environment.NewLine), json);
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "websocketsupport", out var xml));
                Assert.Contains("<IsWebSocketSupported>false</IsWebSocketSupported>", xml);
            }
            finally
            {
                run.Stop();
            }
        }
        // Binary requests: a client's command (a ServerRequest POSTed by CommandServerFacade) reaches the server's
        // request manager on 127.0.0.1; a request type that no registered processor serves is answered 404.
        [Fact]
        public void AServerRequestWithNoRegisteredProcessorIsAnswered404()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = new ExitMulticastRequest(app.Url, Guid.NewGuid(), AuthInfo.CreateFromStrings("root", ""), StreamTypes.Main, Guid.NewGuid());
                var refused = Assert.Throws<WebException>(() => CommandServerFacade.ExecuteCommand(request));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Stop();
            }
        }
        // Authorisation of binary requests: the server's authorizator (here the ONVIF one, over the server's own
        // authorizator on a configuration with no users) lets through only credentials it knows, after which the
        // processor applies its own rule.
        private sealed class OnvifModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IAuthorizator>(new OnvifAuthorizator(new Authorizator(new CommonConfigHolder(new CommonConfig())), new OnvifServerSettings(true, "secret")));
            }
        }

        [Fact]
        public void ABinaryRequestPassesAuthorisationOnlyWithKnownCredentialsThenItsProcessorRules()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<OnvifModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var wrongPassword = new CheckCanConfigureCommand(app.Url, AuthInfo.CreateFromStrings("onvif", MD5Helper.MD5Hash("guess")));
                var refused = Assert.Throws<WebException>(() => CommandServerFacade.ExecuteCommand(wrongPassword));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);

                // The ONVIF account is known (its password hash in either case) but may not configure the server.
                var onvif = new CheckCanConfigureCommand(app.Url, AuthInfo.CreateFromStrings("onvif", MD5Helper.MD5Hash("secret").ToLowerInvariant()));
                var denied = Assert.Throws<ServerAccessDeniedException>(() => CommandServerFacade.ExecuteCommand(onvif));
                Assert.Equal("CheckCanConfigureRequestProcessor", denied.Message);
                // A request whose processor asks nothing more of the user is answered with its data.
                Assert.Equal("We do not have SAU", ServerExecutor.Execute(new SAUAddressRequest(app.Url, onvif.AuthInfo)));
            }
            finally
            {
                run.Stop();
            }
        }
        // The server's own authorizator as the ConnectionModule registers it, over the configuration the server
        // works with: a configured user's request is answered, a wrong password is refused (401); the user's group
        // is refused the channels it is forbidden (live and archive apart), the super user none; a blocked user is
        // told so.
        private sealed class ConfiguredModule : RegistrationModule
        {
            public static readonly CommonConfig Config = new CommonConfig { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("rootpass") };

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
            }
        }

        [Fact]
        public void AConfiguredUserIsAnsweredAndRefusedTheChannelsItsGroupIsForbidden()
        {
            var group = new UserGroup { CanConfigure = true };
            ConfiguredModule.Config.AddUserGroup(group);
            ConfiguredModule.Config.AddUser(new User { Name = "anna", PassHash = MD5Helper.MD5Hash("pass"), Group = group });
            ConfiguredModule.Config.AddUser(new User { Name = "boris", PassHash = MD5Helper.MD5Hash("pass"), Group = group, IsBlocked = true });
            var forbidden = Guid.NewGuid();
            ConfiguredModule.Config.ChannelsBindings[forbidden] = new ChannelBindings();
            ConfiguredModule.Config.ForbidRTchannel(forbidden, group);
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<ConfiguredModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var anna = AuthInfo.CreateFromStrings("anna", MD5Helper.MD5Hash("pass").ToLowerInvariant());
                CommandServerFacade.ExecuteCommand(new CheckCanConfigureCommand(app.Url, anna));
                var refused = Assert.Throws<WebException>(() => CommandServerFacade.ExecuteCommand(new CheckCanConfigureCommand(app.Url, AuthInfo.CreateFromStrings("anna", MD5Helper.MD5Hash("guess")))));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);

                var authorizator = app.Locator.Resolve<IAuthorizator>();
                var root = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                Assert.Equal(new[] { false, true, true, true }, new[] { authorizator.IsGrantedRtForUser(anna, forbidden),
                    authorizator.IsGrantedArchiveForUser(anna, forbidden), authorizator.IsGrantedRtForUser(anna, Guid.NewGuid()), authorizator.IsGrantedRtForUser(root, forbidden) });
                Assert.Equal(AuthStatus.UserBlocked, authorizator.AuthorizeUser(AuthInfo.CreateFromStrings("boris", MD5Helper.MD5Hash("pass")), null).AuthStatus);
                Assert.Equal(AuthStatus.Authorized, authorizator.AuthorizeUser(root, null).AuthStatus);
            }
            finally
            {
                run.Stop();
            }
        }
        // REST: the config description resolver answers only /api/config/description; its resource gives the
        // server's and the configuration's ids to a user who may configure, and is forbidden to others.
        private sealed class StoredConfig : Gardalor.ConfigProviding.ISingleServerConfigReader
        {
            public readonly CommonConfig Config = new CommonConfig();
            public readonly Guid ServerId = Guid.NewGuid();
            public Gardalor.ConfigProviding.SingleServerConfig TryGetSingleServerConfig() { return new Gardalor.ConfigProviding.SingleServerConfig(Config); }
            public Guid TryGetServerId() { return ServerId; }
        }

        [Fact]
        public void TheConfigDescriptionResourceIsResolvedByItsPathAndForbiddenToWhoMayNotConfigure()
        {
            var stored = new StoredConfig();
            var resolver = new ConfigDescriptionRestResourcesResolver(stored);
            Assert.False(resolver.TryResolveResourceByResourcePath("/api/config", out _));
            Assert.True(resolver.TryResolveResourceByResourcePath("/api/config/description", out var resource));

            resource.UserInfo = new Gardalor.Rest.User.UserInfo { Rights = new Gardalor.Rest.User.UserRights { CanConfigure = false } };
            Assert.Throws<Gardalor.Rest.Exceptions.RestForbiddenException>(() => resource.Get());
            resource.UserInfo.Rights.CanConfigure = true;
            var description = (Gardalor.ClientServer.Rest.Config.JsonObjects.RestConfigDescription)resource.Get();
            Assert.Equal(new[] { stored.ServerId, stored.Config.Id }, new[] { description.CurrentServerId, description.ConfigId });
        }
        // The Client API over 127.0.0.1: /api/config/description is answered by the REST controller through the
        // resolver the ConnectionModule registers, for a configured user's Basic credentials; a user who may not
        // configure is told it is forbidden (403 and the error's description), a request without credentials 401.
        private sealed class RestModule : RegistrationModule
        {
            public static readonly StoredConfig Stored = new StoredConfig();

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Stored.Config));
                registry.RegisterInstance<Gardalor.ConfigProviding.ISingleServerConfigReader>(Stored);
            }
        }

        private static HttpStatusCode GetAs(string user, string url, out string body)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
                    body = client.DownloadString(url);
                }
                return HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var reader = new System.IO.StreamReader(e.Response.GetResponseStream()))
                    body = reader.ReadToEnd();
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void TheConfigDescriptionIsAnsweredOverRestToAConfiguredUserOnly()
        {
            var config = RestModule.Stored.Config;
            var admins = new UserGroup { CanConfigure = true };
            var viewers = new UserGroup();
            config.AddUserGroup(admins);
            config.AddUserGroup(viewers);
            config.AddUser(new User { Name = "anna", PassHash = MD5Helper.MD5Hash("pass"), Group = admins });
            config.AddUser(new User { Name = "olga", PassHash = MD5Helper.MD5Hash("pass"), Group = viewers });
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RestModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.Equal(HttpStatusCode.Unauthorized, Get(app.Url + "api/config/description", out _));
                Assert.Equal(HttpStatusCode.OK, GetAs("anna", app.Url + "api/config/description", out var json));
                var description = Newtonsoft.Json.JsonConvert.DeserializeObject<Gardalor.ClientServer.Rest.Config.JsonObjects.RestConfigDescription>(json);
                Assert.Equal(new[] { RestModule.Stored.ServerId, config.Id }, new[] { description.CurrentServerId, description.ConfigId });
                Assert.Equal(HttpStatusCode.Forbidden, GetAs("olga", app.Url + "api/config/description", out var error));
                Assert.Contains("Resource is forbidden for user olga", error);
                Assert.Equal(HttpStatusCode.NotFound, GetAs("anna", app.Url + "api/config/nosuchresource", out _));
            }
            finally
            {
                run.Stop();
            }
        }
            // The web-socket message layer as the ConnectionModule registers it: a command that no registered
        // processor serves is refused by the command processors' registry, and the error message the server then sends crosses the wire
        // (64-byte header, JSON payload) with the command's request id and type.
        [Fact]
        public void AnUnservedWebSocketCommandIsRefusedAndItsErrorMessageCrossesTheWire()
        {
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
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
            // Remote archive intervals: the client's cache of a channel's intervals keeps whole days, joins
        // what arrives later into what it holds, and keeps each channel apart.
        [Fact]
        public void ArchiveIntervalsArriveAsWholeDaysJoinedPerChannel()
        {
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            var day = new DateTime(2026, 3, 2);
            var store = new ChannelIntervalStore();

            store.AddIntervals(new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(day.AddHours(1), day.AddHours(2), first),
                new ArchiveDateTimeInterval(day.AddHours(20), day.AddDays(1).AddHours(3), first),
                new ArchiveDateTimeInterval(day.AddDays(5).AddHours(8), day.AddDays(5).AddHours(9), second),
            });
            store.AddIntervals(new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(day.AddDays(1).AddHours(12), day.AddDays(2).AddHours(1), first),
            });

            var intervals = store.AllIntervals;
            Assert.Equal(2, intervals.Count);
            Assert.Equal(new[] { day, day.AddDays(2), day.AddDays(5), day.AddDays(5) },
                new[] { intervals[0].StartArchiveDateTime, intervals[0].EndArchiveDateTime, intervals[1].StartArchiveDateTime, intervals[1].EndArchiveDateTime });
            Assert.Equal(new[] { first, second }, new[] { intervals[0].ChannelId, intervals[1].ChannelId });
        }
            // Cross-camera tracking, the trajectory between two cameras: the path turns once at a right
        // angle, and the corner's time splits the interval in proportion to the two legs.
        [Fact]
        public void ATrajectoryBetweenCamerasTurnsOnceWithTimeSplitByTheLegs()
        {
            var start = new DateTime(2026, 3, 2, 10, 0, 0);
            var from = new System.Windows.Point(0, 0);
            var to = new System.Windows.Point(30, 10);

            var elbow = ClientLib.TrajectoryMath.GetElbowPoint(from, to, start, start.AddSeconds(40));
            Assert.Equal(new System.Windows.Point(0, 10), elbow.Position);
            Assert.Equal(start.AddSeconds(10), elbow.Time);
            Assert.Equal(new System.Windows.Point(0, 5), ClientLib.TrajectoryMath.InterpolateOrthogonal(from, to, start, start.AddSeconds(40), start.AddSeconds(5)));
            // Given the other way round in time, the path is the same.
            Assert.Equal(new System.Windows.Point(15, 10), ClientLib.TrajectoryMath.InterpolateOrthogonal(to, from, start.AddSeconds(40), start, start.AddSeconds(25)));
        }
            // Cross-camera tracking, a camera's part of a trajectory: the path runs through the camera's point at
        // its middle time, each half turning once; the samples drawn are the halves' corners and the camera's point.
        [Fact]
        public void ACameraTrajectorySegmentIsSampledAtItsCornersAndItsCameraPoint()
        {
            var start = new DateTime(2026, 3, 2, 10, 0, 0);
            var segment = new CameraTrajectorySegment(start, start.AddSeconds(80), start.AddSeconds(40),
                new System.Windows.Point(0, 0), new System.Windows.Point(50, 30), new System.Windows.Point(30, 10),
                Guid.NewGuid(), Guid.NewGuid(), new CurvedPointInterpolator());

            var samples = segment.GetSamples();
            Assert.Equal(new[] { new System.Windows.Point(0, 10), new System.Windows.Point(30, 30), new System.Windows.Point(30, 10) }, samples.Select(p => p.Point).ToArray());
            Assert.Equal(new[] { start.AddSeconds(10), start.AddSeconds(60), start.AddSeconds(40) }, samples.Select(p => p.Time).ToArray());
            Assert.Equal(new System.Windows.Point(30, 20), segment.GetPointAt(start.AddSeconds(50)));
        }
            // Real-time frames to RTSP clients, the requests: a request line is told apart by its method (RTSP
        // tunnelled over HTTP first), an OPTIONS request gives its address and sequence number, and without a
        // sequence number it is a bad request.
        [Fact]
        public void AnRtspRequestIsClassifiedAndParsedAndOneWithoutCSeqIsRefused()
        {
            const string options = "OPTIONS rtsp://127.0.0.1:554/rtsp?channel=1 RTSP/1.0\r\nCSeq: 7\r\n\r\n";
            Assert.True(RtspCommandsBuilder.IsRtspRequest(options));
            Assert.Equal(CommandTypes.Options, RtspCommandsBuilder.GetCommandType(options));
            Assert.Equal(CommandTypes.HttpGet, RtspCommandsBuilder.GetCommandType("GET /rtsp HTTP/1.0\r\nAccept: application/x-rtsp-tunnelled\r\n\r\n"));
            Assert.Equal(CommandTypes.Unknown, RtspCommandsBuilder.GetCommandType("RECORD rtsp://127.0.0.1/ RTSP/1.0\r\nCSeq: 1\r\n"));

            var request = OptionsRequest.Parse(options);
            Assert.Equal("rtsp://127.0.0.1:554/rtsp?channel=1", request.Url);
            Assert.Equal(7, request.CSeq);
            Assert.Contains("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER, PAUSE", request.CreateResponse(true).Serialize());

            Assert.Throws<Gardalor.ClientServer.Rtsp.Exceptions.RtspBadRequestException>(() => OptionsRequest.Parse("OPTIONS rtsp://127.0.0.1/ RTSP/1.0\r\n\r\n"));
        }
            // Real-time frames to RTSP clients: a frame's H.264 units are split at their start codes and put
        // into RTP packets, a large unit as FU-A fragments (start, middle, end; the marker on the last),
        // the sequence number advancing per packet; once the packets are sent and let go, every byte
        // goes back to the memory manager.
        [Fact]
        public void AnH264FrameBecomesRtpPacketsAndGivesItsMemoryBack()
        {
            var memory = new BytesMemoryManager(1 << 20, 4096);
            var frame = new byte[] { 0, 0, 0, 1, 0x67, 1, 2, 3, 0, 0, 0, 1, 0x65 }.Concat(Enumerable.Repeat((byte)7, 3000)).ToArray();
            ushort sequenceNumber = 100;
            var packets = new List<RtpPacket>();
            using (var frameBytes = memory.CreateReferencedBytesFrom(frame))
            using (var units = BytesReferencer.SplitNalUnits(frameBytes, true))
            {
                Assert.Equal(new[] { 4, 3001 }, units.Select(u => u.Length).ToArray());
                foreach (var unit in units)
                    using (var unitPackets = FuaRtpPacketizer.PacketizeFragmented(memory, unit, ref sequenceNumber, 9000))
                        packets.AddRange(unitPackets.Select(p => (RtpPacket)p.CreateReferencedCopy()));
            }

            Assert.Equal(104, sequenceNumber);
            Assert.Equal(new ushort[] { 100, 101, 102, 103 }, packets.Select(p => p.SequenceNumber).ToArray());
            Assert.Equal(new[] { 4, 1442, 1442, 122 }, packets.Select(p => p.Payload.Length).ToArray());
            Assert.Equal(new byte[] { 0x85, 0x05, 0x45 }, packets.Skip(1).Select(p => p.Payload[1]).ToArray());
            Assert.All(packets.Skip(1), p => Assert.Equal(0x7C, p.Payload[0]));
            Assert.Equal(new[] { true, false, false, true }, packets.Select(p => p.Marker).ToArray());

            packets.ForEach(p => p.Dispose());
            Assert.Equal(0, memory.BytesInUse);
        }
    }
}
