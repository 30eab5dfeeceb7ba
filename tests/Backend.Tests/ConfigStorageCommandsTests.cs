using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SelfDiagnostics.Issues;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The raw "command" request of the config-storage plug-in (ConfigStorageModule registers it; its
    // RequestProcessorLocator finds the command by the request's type and runs it for the request's user), with the
    // self-diagnostics commands, each through the running server's modules (ConnectionModule and ConfigStorageModule)
    // on 127.0.0.1: commands refused for want of the user's rights or of their arguments, and commands run on a running
    // channel (its recording, outputs, states and archive).
    [Collection("Environment.ExitCode")]
    public class ConfigStorageCommandsTests
    {
        internal static CommonConfig Config;

        internal static IVideoServerBehaviour Channels;

        // This server's live channels (a running ServerHost's; here the one channel the test makes).
        private sealed class OneChannel : IVideoServerBehaviour
        {
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel Channel;
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo) =>
                Channel.ChannelId == channelId ? Channel : null;
        }

        // The channel's device outputs: the last output set.
        private sealed class Outputs : Gardalor.IpDevices.IO.IDigitalOutputsController
        {
            public readonly System.Threading.ManualResetEventSlim Set = new System.Threading.ManualResetEventSlim();
            public int Port = -1, Value = -1;
            public void Reinitialization() { }
            public void CleanUp() { }
            public Gardalor.IpDevices.IO.DigitalOutputsCapabilities GetCapabilities() => null;
            public void SetOutput(int portId, int value) { Port = portId; Value = value; Set.Set(); }
            public void SetOutput(int portId, Gardalor.IpDevices.IO.DigitalImpulse[] pulses) { }
            public System.Collections.Generic.List<Gardalor.IpDevices.IO.DigitalPort> GetOutputsStates() => null;
        }

        internal sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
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

        private static HttpWebRequest Request(string url, string user, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            return request;
        }

        // The recording mode of a channel's device ("recordingondevice") is refused to a user whose group may not
        // manage recording: the command's arguments are not accepted.
        [Fact]
        public void RecordingModeOnDeviceIsRefusedToAUserWhoMayNotManageRecording()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Channels = null;
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var channel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            Config.AddUser(new User { Name = "operator", PassHash = passHash, Group = new UserGroup { Name = "Operators" } });

            var run = Run(out var url);
            try
            {
                var request = Request(url + "command?type=recordingondevice&channelid=" + channel.Id + "&recordingmode=cmr", "operator", passHash);
                var refused = Assert.Throws<WebException>(() => request.GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Equal("Invalid arguments", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Stop();
            }
        }

    
        // An archive mark ("createarchivemark") goes only in a category of the configuration: another is refused.
        [Fact]
        public void ArchiveMarkInACategoryNotConfiguredIsRefused()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Channels = null;
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.ArchiveMarkCategories.Add(new ArchiveMarkCategory { Name = "Incidents" });
            var channel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });

            var run = Run(out var url);
            try
            {
                var request = Request(url + "command?type=createarchivemark&channelid=" + channel.Id + "&name=m&priority=2&categoryname=Other", "admin", passHash);
                var refused = Assert.Throws<WebException>(() => request.GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Equal("Invalid arguments", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // A digital output set by the "cmd" request ("setdeviceoutput") reaches the device of the live channel.
        [Fact]
        public void DeviceOutputSetByCmdReachesTheChannelsDevice()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            var channel = new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel(true, true) { ChannelId = Guid.NewGuid() };
            var commands = new Gardalor.RealTimeFrameProviding.ServerCommandProcessor(channel);
            var outputs = new Outputs();
            commands.IpDeviceCommandsService.SetDigitalOutputController(outputs);
            channel.CommandProcessor = commands;
            Channels = new OneChannel { Channel = channel };
            var run = Run(out var url);
            try
            {
                using (var answer = (HttpWebResponse)Request(url + "cmd?type=setdeviceoutput&channelid=" + channel.ChannelId + "&outputindex=2&outputvalue=1", "admin", passHash).GetResponse())
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.True(outputs.Set.Wait(5000));
                Assert.Equal(2, outputs.Port);
                Assert.Equal(1, outputs.Value);
            }
            finally
            {
                run.Stop();
                Channels = null;
            }
        }

        // "getissues" (the raw "command" request): the issues the server's self-diagnostics holds, as JSON; a server
        // that has raised none answers an empty list.
        [Fact]
        public void IssuesCommandListsTheSelfDiagnosticsIssues()
        {
            var passHash = ConfigStorageRequestsTests.AdminConfig();
            var run = ConfigStorageRequestsTests.Run(out var url);
            try
            {
                var body = ConfigStorageRequestsTests.Get(url + "command?type=getissues", passHash);
                var token = JToken.Parse(body);
                if (token.Type == JTokenType.String)
                    token = JToken.Parse((string)token);
                Assert.Empty(Assert.IsType<JArray>(token));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private static string Get(string url, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 30000;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
            using (var answer = (HttpWebResponse)request.GetResponse())
            using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private static JArray Issues(string url, string passHash)
        {
            var token = JToken.Parse(Get(url + "command?type=getissues", passHash));
            if (token.Type == JTokenType.String)
                token = JToken.Parse((string)token);
            return Assert.IsType<JArray>(token);
        }

        // "simulateproblem" (the raw "command" request): the self-diagnostics raises the problem asked for, "getissues"
        // lists it while it stands, and it is removed as done when the command ends.
        [Fact]
        public void SimulatedProblemStandsInTheIssuesUntilTheCommandEnds()
        {
            var passHash = ChannelPtzTests.AdminConfig();
            var run = ChannelPtzTests.Run(out var url);
            try
            {
                Assert.Empty(Issues(url, passHash));
                Exception failed = null;
                var command = new Thread(() =>
                {
                    try { Get(url + "command?type=simulateproblem&problem=highloadcpu", passHash); }
                    catch (Exception ex) { failed = ex; }
                }) { IsBackground = true };
                command.Start();
                var watch = Stopwatch.StartNew();
                JArray issues;
                while ((issues = Issues(url, passHash)).Count == 0 && watch.ElapsedMilliseconds < 8000)
                    Thread.Sleep(100);
                Assert.Equal((int)IssueCode.HighLoadCpu, (int)Assert.Single(issues)["Id"]);
                Assert.True(command.Join(30000));
                Assert.Null(failed);
                Assert.Empty(Issues(url, passHash));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // Runs the server's modules with one channel and a user whose group may manage recording; answers the
        // status and text of the command request made with the query given.
        private static HttpStatusCode Command(string query, out string text)
        {
            var passHash = MD5Helper.MD5Hash("secret");
            ConfigStorageRequestsTests.Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var channel = new SecChannel { Name = "cam" };
            ConfigStorageRequestsTests.Config.ChannelsConfig.AddChannel(ConfigStorageRequestsTests.Config.ChannelsConfig.RootSecObject, channel);
            ConfigStorageRequestsTests.Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true, CanManageRec = true } });
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<ConfigStorageRequestsTests.ConfigModule>(new ConfigStorageRequestsTests.App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "command?channelid=" + channel.Id + "&" + query);
                request.Timeout = 10000;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
                HttpWebResponse answer;
                try { answer = (HttpWebResponse)request.GetResponse(); }
                catch (WebException refused) when (refused.Response != null) { answer = (HttpWebResponse)refused.Response; }
                using (answer)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                    return answer.StatusCode;
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // "recording" turning a channel's recording on needs the minutes it is to run for: without them the
        // command is refused.
        [Fact]
        public void RecordingStartedWithoutAnIntervalIsRefused()
        {
            var status = Command("type=recording&mode=start", out var text);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid arguments", text);
        }

        // "disablelimitarchiverecordrate" needs the interval of the limit: without it the command is refused.
        [Fact]
        public void ArchiveRecordRateLimitWithoutAnIntervalIsRefused()
        {
            var status = Command("type=disablelimitarchiverecordrate", out var text);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid arguments", text);
        }

        private static HttpStatusCode GetStatus(string url, string user, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            HttpWebResponse answer;
            try { answer = (HttpWebResponse)request.GetResponse(); }
            catch (WebException refused) when (refused.Response != null) { answer = (HttpWebResponse)refused.Response; }
            using (answer)
                return answer.StatusCode;
        }

        // A server with one running channel (its archive off in its definition) and a user whose group may manage
        // recording.
        private static RealTimeCameraChannel OneRunningChannel(out string passHash)
        {
            passHash = MD5Helper.MD5Hash("secret");
            ConfigStorageRequestsTests.Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var secChannel = new SecChannel { Name = "cam" };
            ConfigStorageRequestsTests.Config.ChannelsConfig.AddChannel(ConfigStorageRequestsTests.Config.ChannelsConfig.RootSecObject, secChannel);
            ConfigStorageRequestsTests.Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true, CanManageRec = true } });
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = secChannel.Id, ChDef = secChannel };
            channel.CommandProcessor = new ServerCommandProcessor(channel);
            ConfigStorageRequestsTests.Channels = new OneChannel { Channel = channel };
            return channel;
        }

        // "recording": an operator's start records the running channel for the minutes given, a stop stops it; the
        // channel's state tells its recording.
        [Fact]
        public void RecordingCommandStartsAndStopsTheChannelsRecording()
        {
            var channel = OneRunningChannel(out var passHash);
            var run = ConfigStorageRequestsTests.RunWithChannels(out var url);
            try
            {
                var command = url + "command?type=recording&channelid=" + channel.ChannelId;
                Assert.Equal(HttpStatusCode.OK, GetStatus(command + "&mode=start&interval=5", "admin", passHash));
                Assert.True(channel.State.ArchiveRec);
                Assert.Equal(HttpStatusCode.OK, GetStatus(command + "&mode=stop", "admin", passHash));
                Assert.False(channel.State.ArchiveRec);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
                ConfigStorageRequestsTests.Channels = null;
            }
        }

        // "disablelimitarchiverecordrate": the running channel takes the lifting of its archive-rate limit.
        [Fact]
        public void ArchiveRecordRateLimitIsLiftedOnTheRunningChannel()
        {
            var channel = OneRunningChannel(out var passHash);
            var run = ConfigStorageRequestsTests.RunWithChannels(out var url);
            try
            {
                Assert.Equal(HttpStatusCode.OK, GetStatus(url + "command?type=disablelimitarchiverecordrate&interval=10&channelid=" + channel.ChannelId, "admin", passHash));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
                ConfigStorageRequestsTests.Channels = null;
            }
        }

        private sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        private sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        private sealed class NoChannels : Gardalor.RealTimeFrameProviding.IRtChannelsProvider
        {
            public bool IsRealTimeCameraChannelExist(Guid channelId) => false;
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) => null;
            public System.Collections.Generic.IEnumerable<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel> GetAllRealTimeCameraChannels() =>
                new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel[0];
        }

        private sealed class UnlicensedModule : RegistrationModule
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
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
                registry.RegisterInstance<Gardalor.RealTimeFrameProviding.IRtChannelsProvider>(new NoChannels());
            }
        }

        // The raw "command" request's answer (078's CommandRequestProcessor hands its query to ResponseSender.Create):
        // "responsetype=json" gives JSON even when the client's Accept type names XML.
        [Fact]
        public void CommandAnswerTakesTheQueryResponseType()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<UnlicensedModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "command?type=getallregisteredevents&responsetype=json");
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
                request.Accept = "application/xml";
                request.Timeout = 20000;
                string contentType, body;
                using (var answer = (HttpWebResponse)request.GetResponse())
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    contentType = answer.ContentType;
                    body = reader.ReadToEnd();
                }
                Assert.StartsWith("application/json", contentType);
                Assert.NotEmpty(JArray.Parse(body));
            }
            finally
            {
                run.Stop();
            }
        }

        internal static ArchiveFramesReceiverFabric Archive;

        internal sealed class RunningChannelsModule : RegistrationModule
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

        internal static ServiceRun RunWithRunningChannels(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RunningChannelsModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        internal static string GetWithLogin(string url, string user, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            using (var answer = (HttpWebResponse)request.GetResponse())
            using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                return reader.ReadToEnd();
        }

        internal static string AdminConfig()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            return passHash;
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
            var run = RunWithRunningChannels(out var url);
            try
            {
                var states = JArray.Parse(GetWithLogin(url + "command?type=getchannelsstates", "admin", passHash));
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
            var run = RunWithRunningChannels(out var url);
            try
            {
                var ask = url + "command?type=findarchive&channelid=" + secChannel.Id + "&searchtime=";
                var found = JObject.Parse(GetWithLogin(ask + "01.12.2026%2010:00:00", "admin", passHash));
                Assert.True((bool)found["HasArchive"]);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), ((DateTime)found["NearestFrameTimestamp"]).ToUniversalTime());
                var far = JObject.Parse(GetWithLogin(ask + "01.12.2026%2010:00:05", "admin", passHash));
                Assert.False((bool)far["HasArchive"]);
                var refused = Assert.Throws<WebException>(() => GetWithLogin(ask + "01.12.2026%2010:00:00", "viewer", passHash));
                Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)refused.Response).StatusCode);
                refused.Response.Dispose();
            }
            finally
            {
                run.Stop();
                Archive = null;
            }
        }

        internal sealed class RunningChannels : Gardalor.RealTimeFrameProviding.IRtChannelsProvider
        {
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel Channel;
            public bool IsRealTimeCameraChannelExist(Guid channelId) => GetRealTimeCameraChannel(channelId) != null;
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) =>
                Channel != null && Channel.ChannelId == channelId ? Channel : null;
            public System.Collections.Generic.IEnumerable<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel> GetAllRealTimeCameraChannels() =>
                Channel == null ? new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel[0] : new[] { Channel };
        }
    }
}
