using System;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands.PTZ;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part core10: the requests it made answered, each through the running server's modules (ConnectionModule and
    // ConfigStorageModule).
    [Collection("Environment.ExitCode")]
    public class Core10Tests
    {
        private static CommonConfig Config;

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        private sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        private sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        private sealed class NoChannels : IRtChannelsProvider
        {
            public bool IsRealTimeCameraChannelExist(Guid channelId) => false;
            public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) => null;
            public System.Collections.Generic.IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels() => new RealTimeCameraChannel[0];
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
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
                registry.RegisterInstance<IRtChannelsProvider>(new NoChannels());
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

        private static HttpStatusCode Refusal(ServerRequest request)
        {
            var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(request));
            return ((HttpWebResponse)refused.Response).StatusCode;
        }

        // The remote-client requests that set what a client's monitor shows (its grid, its view, a text on it): the
        // running server finds their processors (not 404); they are behind the licence, so without a key it refuses
        // them (403) and sends the client nothing.
        [Fact]
        public void MonitorCommandsAreAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", passHash);
                var monitor = Guid.NewGuid();
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SetGridInfoRemoteClientCommandRequest(new ServerUrls(url), auth, monitor,
                    new MonitoringGridInfo { MonitorNum = 1 })));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SetViewInfoRemoteClientCommandRequest(new ServerUrls(url), auth, monitor, new ViewInfo())));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SetMessageOnMonitorRequest(new ServerUrls(url), auth, monitor, "hello")));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
            // "execute" (the Dortevik integration's PTZ commands, no sign-in) is refused with its JSON error while the
        // server's settings leave the integration off (as a fresh server's do).
        [Fact]
        public void PtzExecuteOfTheDortevikIntegrationIsRefusedWhileItIsOff()
        {
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var run = Run(out var url);
            try
            {
                var refused = Assert.Throws<WebException>(() => WebRequest.Create(url + "execute?action=getposition").GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Contains("Dortevik integration is not enabled in server settings", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Camera : PtzControllerBase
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
            var camera = new Camera();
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
