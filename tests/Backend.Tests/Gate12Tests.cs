using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge;
using Gate.VideoBridge.Services;
using Xunit;

namespace Backend.Tests
{
    // Issue 45: 051's gate video bridge starts on the built host (App: CameraServiceFactory.RunService with
    // GateVideoBridgeModule). Its AppConstructor holds WPF windows and is not made here; the probe takes from the
    // module graph what AppConstructor.Construct takes.
    [Collection("Environment.ExitCode")]
    public class Gate12Tests
    {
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
    }
}
