using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Commands.PTZ;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SelfDiagnostics.Issues;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // PTZ on a channel: the "ptz" request answered through the running server's modules (ConnectionModule and
    // ConfigStorageModule) over 127.0.0.1, and the PTZ commands a running channel's device runs on its PTZ controller
    // (a stand-in controller here).
    [Collection("Environment.ExitCode")]
    public class ChannelPtzTests
    {
        internal static CommonConfig Config;

        internal sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        internal sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        internal sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        internal sealed class RootModule : RegistrationModule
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
            }
        }

        internal sealed class App : IChannelEvents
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

        internal static ServiceRun Run(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        internal static string AdminConfig()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            return passHash;
        }

        private static string GetAs(string url, string user, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 30000;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            using (var answer = (HttpWebResponse)request.GetResponse())
            using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                return reader.ReadToEnd();
        }

        // "ptz" (a user's PTZ command on a channel's camera): a user whose group may not use PTZ, a request without a
        // channel, a channel the configuration does not hold and a channel without PTZ are each refused with the reason.
        [Fact]
        public void PtzRequestIsRefusedWithItsReason()
        {
            var passHash = AdminConfig();
            Config.AddUser(new User { Name = "viewer", PassHash = passHash, Group = new UserGroup { Name = "Viewers", CanPTZ = false } });
            Config.Users.First(u => u.Name == "admin").Group.CanPTZ = true;
            var fixedCamera = new SecChannel { Name = "fixed", IsPTZ = false };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, fixedCamera);
            var run = Run(out var url);
            try
            {
                Assert.Equal("User is not allowed to access PTZ", GetAs(url + "ptz?command=stop&channelid=" + fixedCamera.Id, "viewer", passHash));
                Assert.Equal("Parameter 'channelid' is not presented", GetAs(url + "ptz?command=stop", "admin", passHash));
                Assert.Equal("Channel is not found", GetAs(url + "ptz?command=stop&channelid=" + Guid.NewGuid(), "admin", passHash));
                Assert.Equal("PTZ is not switched on camera", GetAs(url + "ptz?command=stop&channelid=" + fixedCamera.Id, "admin", passHash));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Camera : PtzControllerBase
        {
            public string Moved;
            public int Preset = -1;
            public override string[] GetPresetsNames() => new[] { "door", "gate" };
            public override void SetPresetPosition(int presetIndex) => Preset = presetIndex;
            protected override void MoveContinuous(int panSpeed, int tiltSpeed) => Moved = panSpeed + "," + tiltSpeed;
        }

        // The "ptz" request's commands as a running channel's device runs them on its PTZ controller: a continuous
        // move, a preset by its number (the first is 1), and the presets and capabilities asked for, answered as the
        // channel's events.
        [Fact]
        public void RunningChannelsDeviceRunsThePtzRequestsCommands()
        {
            var channelId = Guid.NewGuid();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = channelId };
            var receiver = new ServerEventReceiver(channelId);
            receiver.Start();
            channel.CommandProcessor = new ServerCommandProcessor(channel);
            channel.CommandProcessor.IpDeviceCommandsService.EventReceiver = receiver;
            channel.EventReceiver = receiver;
            channel.StartEventsProcessing();
            var camera = new Camera();
            channel.CommandProcessor.IpDeviceCommandsService.SetPtzController(camera, new System.Collections.Generic.List<Gardalor.Tour.PtzTour>(),
                Gardalor.Config.RotationModes.Default, Gardalor.Config.RotationModes.Default);

            channel.ExecCommand(new StartMovePtzCommand(StreamTypes.MainStream, 3, -2), false);
            Assert.Equal("3,-2", camera.Moved);
            channel.ExecCommand(new GoToPresetPtzCommand(2), false);
            Assert.Equal(1, camera.Preset);

            var presets = channel.ExecutePtzCommandAndGetResponseEventOrNull<PtzPresetRefreshEvent>(new PresetsQueryPtzCommand());
            Assert.Equal(new[] { "door", "gate" }, Assert.IsType<PtzPresetRefreshEvent>(presets).PresetsNames);
            var capabilities = channel.ExecutePtzCommandAndGetResponseEventOrNull<PtzCapabilitiesEvent>(new GetCapabilitiesPtzCommand());
            Assert.NotNull(Assert.IsType<PtzCapabilitiesEvent>(capabilities).Capabilities);
        }

        private sealed class PositionCamera : PtzControllerBase
        {
            public int ZoomedOut;
            public override string[] GetPresetsNames() => new string[0];
            public override AbsoluteCameraPosition GetAbsolutePosition() => new AbsoluteCameraPosition(30, -5, 2);
            public override void StepZoomOut(int step) => ZoomedOut += step;
        }

        // The PTZ commands a running channel's device runs on its PTZ controller: a zoom step goes to the controller,
        // and the position asked for comes back as the channel's event that the waiting caller takes.
        [Fact]
        public void RunningChannelsDeviceRunsPtzCommandsAndAnswersItsPosition()
        {
            var channelId = Guid.NewGuid();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = channelId };
            var receiver = new ServerEventReceiver(channelId);
            receiver.Start();
            channel.CommandProcessor = new ServerCommandProcessor(channel);
            channel.CommandProcessor.IpDeviceCommandsService.EventReceiver = receiver;
            channel.EventReceiver = receiver;
            channel.StartEventsProcessing();
            var camera = new PositionCamera();
            channel.CommandProcessor.IpDeviceCommandsService.SetPtzController(camera, new System.Collections.Generic.List<Gardalor.Tour.PtzTour>(),
                Gardalor.Config.RotationModes.Default, Gardalor.Config.RotationModes.Default);

            channel.ExecCommand(new ZoomPtzCommand(-10), false);
            Assert.Equal(10, camera.ZoomedOut);

            var position = channel.ExecutePtzCommandAndGetResponseEventOrNull<CameraAbsolutePositionPtzEvent>(new GetAbsolutePositionPtzCommand());
            Assert.NotNull(position);
            Assert.Equal(30, position.AbsoluteCameraPosition.PanAbsolutePositionInDegrees);
            Assert.Equal(-5, position.AbsoluteCameraPosition.TiltAbsolutePositionInDegrees);
            Assert.Equal(2, position.AbsoluteCameraPosition.ZoomAbsoluteFactor);
        }
    }
}
