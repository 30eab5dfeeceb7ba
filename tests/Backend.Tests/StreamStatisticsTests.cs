using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // 081's web-socket stream-statistics command on the running server (as ServerInfoAndTimeRequestsTests runs it):
    // ConnectionModule registers the command's processor and StreamsStatisticsService, which asks this server's own
    // HTTP API (127.0.0.1, the configured client-server port) for the cameras' statistics.
    //
    // What the licence allows: with no key (the HASP stand-in gives no licence values) none of the server's
    // channels is allowed and a configuration using the server raises licence errors; a key allowing one camera
    // and one server allows the same configuration.
    [Collection("Environment.ExitCode")]
    public class StreamStatisticsTests
    {
        internal sealed class Connection : ConnectionController
        {
            public readonly List<CommandResponse> Sent = new List<CommandResponse>();
            public Guid GetClientId() { return Guid.NewGuid(); }
            public AuthInfo GetAuthInfo() { return AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass")); }
            public Task SendResponseAsync(CommandResponse response) { lock (Sent) Sent.Add(response); return Task.CompletedTask; }
            public Task CloseConnectionAsync(WebSocketCloseStatus closeStatus, string statusDescription) { return Task.CompletedTask; }
        }

        [Fact]
        public void TheStreamStatisticsCommandReportsEachCameraWaitingWhileTheServersApiGivesNoStatistics()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                Assert.True(run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() > 0);

                var processors = run.Services.Resolve<ICommandProcessor>();
                var connection = new Connection();
                var requestId = Guid.NewGuid();
                var cameras = new[] { Guid.NewGuid(), Guid.NewGuid() };
                var command = "{\"requestId\":\"" + requestId + "\",\"commandType\":9,\"parameters\":{\"camerasIds\":[\"" + cameras[0] + "\",\"" + cameras[1] + "\"]}}";
                try
                {
                    // The server's API has no "streamsstatistics" method: the answer is no statistics, so each camera
                    // asked for is reported waiting, with a success code.
                    Assert.True(processors.ProcessCommand(CommandType.GetStreamsStatistics, connection).ProcessCommandAsync(command).Wait(20000));
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }

                var answer = Assert.Single(connection.Sent);
                Assert.Equal(requestId, answer.RequestId);
                Assert.Equal(MessageCode.Success, answer.MessageCode);
                var statistics = (JArray)JObject.Parse(Encoding.UTF8.GetString(answer.Payload))["CamerasStatistics"];
                Assert.Equal(2, statistics.Count);
                Assert.Equal(cameras[0], (Guid)statistics[0]["CameraId"]);
                Assert.Equal("Waiting", (string)statistics[0]["Status"]);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

    

        [Fact]
        public void ACameraStreamsInfoRequestIsAnsweredWithTheRunningCamerasOnly()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // Through the server's locator (over the wire it needs the licence, 403 without a key; the port is the
                // configured one, which other servers on this machine may hold): one answer, with no camera while none
                // runs (no key, no channel).
                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50126), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var request = new CameraStreamsInfoRequest(url, op);
                var answer = Assert.IsType<CameraStreamsInfoRequestResponse>(Assert.Single(locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, op, null)).Process(request).Cast<object>()));
                Assert.Empty(answer.CamerasStreamsInfo);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(ChannelStreamTypes.Video, f)); }
        }

        // The statistics of a live channel: the server's updater fills them from the frames the channel received,
        // for the channels the configuration binds to the server; until then they are empty.
        [Fact]
        public void UpdaterFillsTheStatisticsOfTheServersChannels()
        {
            // In a domain of its own: a server another test ran keeps its updater going after its stop, and that one
            // drops the collectors (statics) of the channels not in its configuration.
            var domain = AppDomain.CreateDomain("statistics", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(UpdaterFillsTheStatistics);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void UpdaterFillsTheStatistics()
        {
            var config = new CommonConfig("system");
            var serverId = Guid.NewGuid();
            var channelDef = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channelDef);
            config.ChannelsBindings[channelDef.Id] = new ChannelBindings { ServerId = serverId };
            var camera = new Camera();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = channelDef.Id, CameraService = camera };
            var bytes = new BytesMemoryManager(1024, 64);
            foreach (var frame in new RawFrame[] { new RawH264IFrame(bytes.CreateReferencedBytes(8)),
                new RawH264PFrame(bytes.CreateReferencedBytes(8)), new RawH264IFrame(bytes.CreateReferencedBytes(8)) })
                camera.Send(frame);
            Assert.False(channel.GetStreamsStatistics().TryGetStreamStatistics(ChannelStreamTypes.Video, out _));

            StreamStatistics statistics;
            using (new StreamStatisticsUpdater(serverId, () => config))
            {
                var waitUntil = DateTime.UtcNow.AddSeconds(5);
                while (!channel.GetStreamsStatistics().TryGetStreamStatistics(ChannelStreamTypes.Video, out statistics) && DateTime.UtcNow < waitUntil)
                    Thread.Sleep(50);
            }

            Assert.True(statistics.TryGetAvgFrameBitrate5Sec(out var bitrate));
            Assert.Equal(24 / 5.0, bitrate, 6);
            Assert.True(statistics.TryGetAvgGovIntervalMs(out _));
            Assert.False(statistics.TryGetStreamSize(out _));
        }

        private sealed class NoChannels : IRtChannelsProvider
        {
            public bool IsRealTimeCameraChannelExist(Guid channelId) { return false; }

            public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) { return null; }

            public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels() { return new RealTimeCameraChannel[0]; }
        }

        // The ONVIF service asks the server's stream statistics (ServerHost keeps them as rtChannelsWatcher): a
        // channel with no statistics yet gets the defaults, never 0x0 or a zero rate.
        [Fact]
        public void OnvifStatisticsGiveTheDefaultsForAChannelWithoutStatistics()
        {
            var provider = new OnvifStreamStatisticsProvider(new NoChannels());
            try
            {
                var channelId = Guid.NewGuid();
                var resolution = provider.GetResolution(channelId, ChannelStreamTypes.MainStream);
                Assert.Equal(1920, resolution.Width);
                Assert.Equal(1080, resolution.Height);
                Assert.Equal(2000, provider.GetBitrateKbps(channelId, ChannelStreamTypes.MainStream));
                Assert.Equal(25, provider.GetFrameRate(channelId, ChannelStreamTypes.MainStream));
                Assert.Equal(50, provider.GetGovLength(channelId, ChannelStreamTypes.MainStream));
            }
            finally
            {
                provider.Dispose();
            }
        }
    }
}
