using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Gate.VideoBridge;
using Gate.VideoBridge.Services;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// The bridge program's root module (for the product-named module its App starts): the client services 051's bridge
    /// registers, with the sync thread as the live channels' provider (AppConstructor takes it back as SyncThread).
    /// </summary>
    internal class OrionBridgeAppModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry moduleRegistrator, ExecutionContext environment)
        {
            moduleRegistrator.Register<GateCommonConfigModule>();
            moduleRegistrator.Register<ConfigProvidingClientServicesModule>();
            moduleRegistrator.Register<RealTimeFrameProvidingClientServicesModule>();
            moduleRegistrator.Register<CommonConfigModule<GateCommonConfigController>>();
            moduleRegistrator.Register<ClientFrameworkFacadeModule>();
            moduleRegistrator.Register<GuiModule>();
            moduleRegistrator.Register<GateAppModeModule>();
            moduleRegistrator.Register<ServerAvailabilityModule>();
        }

        public override void RegisterServices(ServiceRegistry2 serviceRegistrator, ExecutionContext environment)
        {
            serviceRegistrator.Register<IServiceBuilderFactory, ServiceBuilderFactory>();
            serviceRegistrator.Register<ICommonConfigController, GateCommonConfigController>();
            serviceRegistrator.Register<IAppMode, GateAppMode>();
            serviceRegistrator.Register<IRtChannelsProvider, SyncThread>();
            serviceRegistrator.RegisterInstance<ISingleServerConfigReader>(new SingleServerConfigModifier(true));
        }
    }
}
