using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge.Common;
using Gate.VideoBridge.Gui;
using Gate.VideoBridge.Services;
using System.Windows.Forms;

namespace Gate.VideoBridge
{
    /// <summary>
    /// Root module of the bridge. The sub-modules and services registered here are what
    /// AppConstructor later resolves from the service locator.
    /// </summary>
    internal class GateVideoBridgeModule : ClientApplicationModule
    {
        public override void RegisterSubModules(IModuleRegistrator moduleRegistrator, IEnvironment environment)
        {
            moduleRegistrator.AddModule<GateCommonConfigModule>();
            moduleRegistrator.AddModule<ConfigProvidingClientServicesModule>();
            moduleRegistrator.AddModule<RealTimeFrameProvidingClientServicesModule>();
            // The generic common-config module is bound to the Gate controller, which is also
            // registered below as ICommonConfigController.
            moduleRegistrator.AddModule<CommonConfigModule<Services.GateCommonConfigController>>();
            moduleRegistrator.AddModule<ClientFrameworkFacadeModule>();
            moduleRegistrator.AddModule<GuiModule>();
            moduleRegistrator.AddModule<GateAppModeModule>();
            moduleRegistrator.AddModule<ServerAvailabilityModule>();
        }

        public override void RegisterServices(IServiceRegistrator serviceRegistrator, IEnvironment environment)
        {
            serviceRegistrator.RegisterService<IServiceBuilderFactory, ServiceBuilderFactory>();
            serviceRegistrator.RegisterService<ICommonConfigController, Gate.VideoBridge.Services.GateCommonConfigController>();
            serviceRegistrator.RegisterService<IAppMode, GateAppMode>();
            serviceRegistrator.RegisterService<IRtChannelsProvider, RtChannelsProvider>();
            // The config reader is registered as a ready-made instance, not by type.
            ISingleServerConfigReader singleServerConfigReader = new SingleServerConfigReader();
            serviceRegistrator.RegisterService(singleServerConfigReader);
            serviceRegistrator.RegisterService<IClientFrameworkInitParamsSupplier, ClientFrameworkInitParamsSupplier>();
            serviceRegistrator.RegisterService<IClientConfigRootPathProvider, ClientConfigRootPathProvider>();
        }
    }
}
