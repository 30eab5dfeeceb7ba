using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gate.Common;
using Gate.VideoBridge;
using Gate.VideoBridge.Common;
using Gate.VideoBridge.Services;
using Xunit;

namespace Backend.Tests
{
    // 051's gate video bridge: its settings (server, user, window places, start task) kept in GateVideoBridge.settings
    // under the client's config folder, loaded at start and saved from its settings form; its start on the built host
    // (App: CameraServiceFactory.RunService with GateVideoBridgeModule), where AppConstructor holds WPF windows and is
    // not made here, so a probe takes from the module graph what AppConstructor.Construct takes; and its configuration
    // taken from the server named in its settings (ServerBridge.GetConfigFromServer, ClientConfigHolder), from which it
    // builds its live channels (RtChannelsProvider).
    public class GateVideoBridgeTests
    {
        private sealed class ConfigRoot : IClientConfigRootPathProvider
        {
            public string ConfigPaths { get; set; }
        }

        [Fact]
        public void BridgeSettingsAreSavedAndLoadedBack()
        {
            var root = new ConfigRoot { ConfigPaths = Path.Combine(Path.GetTempPath(), "gate-video-bridge-" + Guid.NewGuid().ToString("N")) };
            try
            {
                GateVideoBridgeSettings.LoadSettings(root);
                var settings = GateVideoBridgeSettings.Instance;
                Assert.Equal("127.0.0.1", settings.ServerIp);
                Assert.Equal(8080, settings.ServerPort);
                Assert.Equal("root", settings.UserName);

                var channelId = Guid.NewGuid();
                settings.ServerPort = 18080;
                settings.UserPassword = "secret";
                settings.SetWindowGeometry(channelId, new WindowGeometry(10, 20, 640, 480));
                ApplicationStartScheduler.ScheduleApplicationStart();
                Assert.True(settings.IsApplicationStartScheduled);
                settings.SaveSettings();

                GateVideoBridgeSettings.LoadSettings(root);
                var loaded = GateVideoBridgeSettings.Instance;
                Assert.NotSame(settings, loaded);
                Assert.Equal(18080, loaded.ServerPort);
                Assert.Equal(MD5Helper.MD5HashWithCheckEmpty("secret"), loaded.UserPasswordHash);
                Assert.True(loaded.IsApplicationStartScheduled);
                WindowGeometry geometry;
                Assert.True(loaded.TryGetWindowGeometry(channelId, out geometry));
                Assert.Equal(640, geometry.Width);
                Assert.False(loaded.TryGetWindowGeometry(Guid.NewGuid(), out geometry));
            }
            finally
            {
                if (Directory.Exists(root.ConfigPaths))
                    Directory.Delete(root.ConfigPaths, true);
            }
        }

        // A damaged settings file does not stop the bridge's start: the error is logged and the defaults are taken.
        [Fact]
        public void DamagedSettingsFileGivesDefaults()
        {
            var root = new ConfigRoot { ConfigPaths = Path.Combine(Path.GetTempPath(), "gate-video-bridge-" + Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(root.ConfigPaths);
            try
            {
                File.WriteAllBytes(Path.Combine(root.ConfigPaths, "GateVideoBridge.settings"), new byte[] { 1, 2, 3 });
                GateVideoBridgeSettings.LoadSettings(root);
                Assert.Equal("127.0.0.1", GateVideoBridgeSettings.Instance.ServerIp);
                Assert.False(GateVideoBridgeSettings.Instance.IsApplicationStartScheduled);
            }
            finally
            {
                Directory.Delete(root.ConfigPaths, true);
            }
        }

        private sealed class ConstructorProbe : IChannelEvents
        {
            public IServiceLocator Locator;
            public bool Released;

            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator;
            }

            public void Run(ApplicationTerminator appTerminator)
            {
            }

            public void Release()
            {
                Released = true;
            }
        }

        [Fact]
        public void BridgeModuleGivesEveryServiceTheAppConstructorTakes()
        {
            var probe = new ConstructorProbe();
            var run = CameraServiceFactory.RunService<GateVideoBridgeModule>(probe, new CommandLineOptions(new string[0], false));
            try
            {
                run.Start();
                var locator = probe.Locator;
                // The common config module and the bridge share one Gate controller.
                var controller = locator.Resolve<ICommonConfigController>();
                Assert.IsType<GateCommonConfigController>(controller);
                Assert.Same(controller, locator.Resolve<ICommonConfigReader>());
                // AppConstructor casts the live channels' provider to the bridge's own.
                Assert.IsType<RtChannelsProvider>(locator.Resolve<IRtChannelsProvider>());
                Assert.NotNull(locator.Resolve<ISingleServerConfigReader>());
                Assert.NotNull(locator.Resolve<IArchiveServerInfoSource>());
                Assert.NotNull(locator.Resolve<IDecodingClientService>().GetColorEstimatorFactory());
                Assert.NotNull(locator.Resolve<IAuthorizator>());
                Assert.NotNull(locator.Resolve<IGeneralConfigParamsReader>());
                Assert.NotNull(locator.Resolve<IMultiServerConfigReader>());
                Assert.NotNull(locator.Resolve<IClientLocalConfigReader>());
                Assert.NotNull(locator.Resolve<IChannelsConfigReader>());
                Assert.NotNull(locator.Resolve<ISynchronizationService>());
                Assert.NotNull(locator.Resolve<IFrameProvidingService>());
                Assert.NotNull(locator.Resolve<IGlobalRenderService>());
                Assert.IsType<GateAppMode>(locator.Resolve<IAppMode>());
                Assert.NotNull(locator.Resolve<ArchiveFramesReceiverFabric>());
                Assert.NotNull(locator.Resolve<IServerUrlRegistry>());
                Assert.NotNull(locator.Resolve<IClientConfigRootPathProvider>().ConfigPaths);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
            Assert.True(probe.Released);
        }

        // A server that does not answer: the load fails (logged as "server unavailable"), no configuration is kept,
        // the read-only config controller says none exists and a channel asked for is not made.
        [Fact]
        public void BridgeWithoutReachableServerKeepsNoConfigAndMakesNoChannel()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var root = new ConfigRoot { ConfigPaths = Path.Combine(Path.GetTempPath(), "gate-video-bridge-" + Guid.NewGuid().ToString("N")) };
            try
            {
                GateVideoBridgeSettings.LoadSettings(root);
                GateVideoBridgeSettings.Instance.ServerIp = "127.0.0.1";
                GateVideoBridgeSettings.Instance.ServerPort = closedPort;

                var assembly = typeof(RtChannelsProvider).Assembly;
                var bridgeType = assembly.GetType("Gate.VideoBridge.Common.ServerBridge", true);
                var bridge = Activator.CreateInstance(bridgeType, true);
                bridgeType.GetField("Instance").SetValue(null, bridge);

                Assert.False((bool)bridgeType.GetMethod("GetConfigFromServer").Invoke(bridge, null));

                var controller = (ICommonConfigController)Activator.CreateInstance(
                    assembly.GetType("Gate.VideoBridge.Services.GateCommonConfigController", true), true);
                Assert.False(controller.ConfigExists);

                var provider = new RtChannelsProvider();
                var channelId = Guid.NewGuid();
                Assert.Null(provider.GetRealTimeCameraChannel(channelId));
                Assert.True(provider.IsRealTimeCameraChannelExist(channelId));
            }
            finally
            {
                if (Directory.Exists(root.ConfigPaths))
                    Directory.Delete(root.ConfigPaths, true);
            }
        }
    }
}
