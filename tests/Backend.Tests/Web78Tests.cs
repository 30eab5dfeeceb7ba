using System;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // Part web7: the server commands of the raw "command" request (ConfigStorageModule's RequestProcessorLocator) and
    // the requests of 081 brought in by it, each through the running server.
    [Collection("Environment.ExitCode")]
    public class Web78Tests
    {
        private static CommonConfig Config;
        private static IVideoServerBehaviour Channels;
        private static ArchiveFramesReceiverFabric Archive;

        private sealed class OneChannel : IVideoServerBehaviour
        {
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel Channel;
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo) =>
                Channel.ChannelId == channelId ? Channel : null;
        }

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        // A fresh server's settings (the Dortevik integration off) and no licence loaded.
        private sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        private sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                if (Channels != null)
                    registry.RegisterInstance<IVideoServerBehaviour>(Channels);
                if (Archive != null)
                    registry.RegisterInstance<ArchiveFramesReceiverFabric>(Archive);
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
                registry.RegisterInstance<Gardalor.RealTimeFrameProviding.IRtChannelsProvider>(new RunningChannels());
            }
        }

        private sealed class App : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        private static ServiceRun Run(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        private static string Get(string url, string user, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            using (var answer = (HttpWebResponse)request.GetResponse())
            using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private static string AdminConfig()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            return passHash;
        }

        // "getallregisteredevents" lists the event types of the server's catalog that the HTTP API gives, with names.
        [Fact]
        public void RegisteredEventsAreTheHttpApiEventTypes()
        {
            var passHash = AdminConfig();
            Channels = null;
            var run = Run(out var url);
            try
            {
                var listed = JArray.Parse(Get(url + "command?type=getallregisteredevents", "admin", passHash))
                    .Select(e => (Guid)e["Id"]).ToList();
                var expected = EventCatalog.GetInstance().EventDescriptions.Values
                    .Where(d => !string.IsNullOrEmpty(d.GUIName) && d.EventType.GetCustomAttributes(true)
                        .OfType<Gardalor.RealTimeFrameProviding.EventIsUsedInHttpApiAttribute>().Any())
                    .Select(d => d.GUID).ToList();
                Assert.NotEmpty(listed);
                Assert.Equal(expected.OrderBy(g => g), listed.OrderBy(g => g));
            }
            finally
            {
                run.Stop();
            }
        }

        // "getchannelsstates": the state of each enabled channel running on this server (its recording, its streams).
        [Fact]
        public void ChannelsStatesGiveTheRunningChannelsRecordingAndStreams()
        {
            var passHash = AdminConfig();
            var secChannel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, secChannel);
            var channel = new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel(true, true) { ChannelId = secChannel.Id };
            channel.State.ArchiveRec = true;
            channel.State.SetStreamState(Gardalor.IpDevices.ChannelStreamTypes.SubStreamA, Gardalor.RealTimeFrameProviding.StreamState.Online);
            Channels = new OneChannel { Channel = channel };
            var run = Run(out var url);
            try
            {
                var states = JArray.Parse(Get(url + "command?type=getchannelsstates", "admin", passHash));
                var state = Assert.Single(states);
                Assert.Equal(secChannel.Id, (Guid)state["Id"]);
                Assert.True((bool)state["IsRecordingOn"]);
                var stream = Assert.Single((JArray)state["StreamsStates"]);
                Assert.Equal("SubStreamA", (string)stream["Type"]);
                Assert.Equal("Online", (string)stream["State"]);
            }
            finally
            {
                run.Stop();
                Channels = null;
            }
        }
            // A channel's archive holding one frame: each receiver sends it, then the archive's end.
        private sealed class OneFrameArchive : ArchiveFramesReceiverFabric
        {
            public DateTime FrameTime;

            public Gardalor.Archiving.ArchiveFramesReceiverBase GetFramesReceiver(Gardalor.Archiving.ArchiveFramesReceiverParams receiverParams,
                Gardalor.Archiving.FrameCallback framesDistributor, int maxBufferedVideoFrames, User user = null, string forceServerUrl = null)
            {
                return new Receiver(receiverParams, framesDistributor, maxBufferedVideoFrames, FrameTime);
            }

            private sealed class Receiver : Gardalor.Archiving.ArchiveFramesReceiverBase
            {
                private readonly DateTime _time;

                public Receiver(Gardalor.Archiving.ArchiveFramesReceiverParams p, Gardalor.Archiving.FrameCallback d, int max, DateTime time) : base(p, d, max)
                {
                    _time = time;
                }

                protected override void ExecuteReceiving(object state)
                {
                    var p = (Gardalor.Archiving.ArchiveFramesReceiverParams)state;
                    var frame = new Gardalor.RealTimeFrameProviding.RawFrameWrapper(new Gardalor.Frames.Video.RawH264IFrame(new ByteArrayReference(new byte[] { 1, 2, 3 }))) { TimeStamp = _time };
                    using (var m = new Gardalor.Archiving.ArchiveFramesMessage(p.SessionId, FrameTypes.Video, new Gardalor.RealTimeFrameProviding.FrameRef(frame, p.ChannelId), p.VideoLink))
                        FramesDistributor.SendMessage(m);
                    FramesDistributor.SendMessage(new Gardalor.Archiving.ArchiveFramesMessage(p.SessionId, FrameTypes.Video, null, null, true));
                    FramesDistributor.SetCompleted(true);
                }
            }
        }

        // "findarchive": the archive's frame nearest the time asked for, when it is within a second of it; a group
        // forbidden to watch the channel live may not look into its archive.
        [Fact]
        public void FindArchiveGivesTheNearestFrameWithinASecondToAUserWhoMayWatchTheChannel()
        {
            var passHash = AdminConfig();
            var viewers = new UserGroup { Name = "Viewers" };
            Config.AddUser(new User { Name = "viewer", PassHash = passHash, Group = viewers });
            var secChannel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, secChannel);
            Config.ChannelsBindings[secChannel.Id] = new ChannelBindings();
            Config.ChannelsBindings[secChannel.Id].ForbidRealTimeForGroup(viewers);
            Channels = null;
            Archive = new OneFrameArchive { FrameTime = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) };
            var run = Run(out var url);
            try
            {
                var ask = url + "command?type=findarchive&channelid=" + secChannel.Id + "&searchtime=";
                var found = JObject.Parse(Get(ask + "01.12.2026%2010:00:00", "admin", passHash));
                Assert.True((bool)found["HasArchive"]);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), ((DateTime)found["NearestFrameTimestamp"]).ToUniversalTime());
                var far = JObject.Parse(Get(ask + "01.12.2026%2010:00:05", "admin", passHash));
                Assert.False((bool)far["HasArchive"]);
                var refused = Assert.Throws<WebException>(() => Get(ask + "01.12.2026%2010:00:00", "viewer", passHash));
                Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)refused.Response).StatusCode);
                refused.Response.Dispose();
            }
            finally
            {
                run.Stop();
                Archive = null;
            }
        }

        // "getcameras" (Dortevik integration, no sign-in) is refused with its JSON error while the server's settings leave
        // the integration off (as a fresh server's do).
        [Fact]
        public void CamerasOfTheDortevikIntegrationAreRefusedWhileItIsOff()
        {
            AdminConfig();
            Channels = null;
            var run = Run(out var url);
            try
            {
                var refused = Assert.Throws<WebException>(() => WebRequest.Create(url + "getcameras").GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Contains("Dortevik integration is not enabled in server settings", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Stop();
            }
        }

        private sealed class RunningChannels : Gardalor.RealTimeFrameProviding.IRtChannelsProvider
        {
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel Channel;
            public bool IsRealTimeCameraChannelExist(Guid channelId) => GetRealTimeCameraChannel(channelId) != null;
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) =>
                Channel != null && Channel.ChannelId == channelId ? Channel : null;
            public System.Collections.Generic.IEnumerable<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel> GetAllRealTimeCameraChannels() =>
                Channel == null ? new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel[0] : new[] { Channel };
        }

        // The cameras' statuses "getcameras" answers: the enabled channels numbered in the configuration's order; a
        // channel just started (no subscriber yet, the camera statistics' start-up state) is "working".
        [Fact]
        public void CamerasStatusesNumberTheEnabledChannelsAndTakeAStartingOneAsWorking()
        {
            AdminConfig();
            var disabled = new SecChannel { Name = "off", IsDisabled = true };
            var running = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, disabled);
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, running);
            var channels = new RunningChannels { Channel = new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel(true, true) { ChannelId = running.Id } };
            var statuses = new ChannelStatusProvider(new OwnServer(), channels).GetChannelStatuses();
            var json = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(new CameraListResponse { Cameras = statuses }));
            var camera = Assert.Single((JArray)json["cameras"]);
            Assert.Equal(running.Id, (Guid)camera["id"]);
            Assert.Equal(0, (int)camera["channel"]);
            Assert.Equal("working", (string)camera["status"]);
        }
            private sealed class NoArchive : IVideoServerProvider
        {
            public Guid ServerUid => Guid.Empty;
            public ArchiveReader ArchiveReader => null;
        }

        // The Client API's "/api/channels/{id}/status" (ChannelRestResourceResolver, registered by ServiceModule): a
        // configured channel's live status for a user who may configure (a channel not running: each stream off, Ok),
        // forbidden to others.
        [Fact]
        public void ChannelStatusResourceGivesAConfiguredChannelsStreamsToAUserWhoMayConfigure()
        {
            AdminConfig();
            var secChannel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, secChannel);
            var resolver = new ChannelRestResourceResolver(new NoArchive(), new RunningChannels(), new OwnServer());
            Assert.False(resolver.TryResolveResourceByResourcePath("/api/channels/" + secChannel.Id + "/other", out _));
            Assert.True(resolver.TryResolveResourceByResourcePath("/api/channels/" + secChannel.Id + "/status", out var resource));

            resource.UserInfo = new Gardalor.Rest.User.UserInfo { Rights = new Gardalor.Rest.User.UserRights { CanConfigure = false } };
            Assert.Throws<Gardalor.Rest.Exceptions.RestForbiddenException>(() => resource.Get());
            resource.UserInfo.Rights.CanConfigure = true;
            var status = (Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelStatus)resource.Get();
            Assert.Equal(secChannel.Id, status.Id);
            Assert.Equal("cam", status.Name);
            Assert.Equal("Ok", status.Status);
            Assert.Contains(status.StreamsStatuses, stream => stream.StreamType == StreamTypes.Main && !stream.IsEnabled);
        }
    }
}
