using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The channel commands of the config-storage plug-in: the raw "command" request ConfigStorageModule registers, its
    // command found by the request's type and run for the request's user.
    [Collection("Environment.ExitCode")]
    public class ConfigStorageCommandsTests
    {
        private static CommonConfig Config;
        private static IVideoServerBehaviour Channels;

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

        private sealed class OwnServer : ISingleServerConfigReader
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
    }
}
