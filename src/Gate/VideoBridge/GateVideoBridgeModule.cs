/*
 * Declares the dependency setup for the bridge: RegisterModules pulls in eight feature modules,
 * and RegisterServices binds the bridge's own implementations to the interfaces that
 * AppConstructor later resolves.
 */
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
    internal class GateVideoBridgeModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry moduleRegistrator, ExecutionContext environment)
        {
            moduleRegistrator.Register<GateCommonConfigModule>();
            moduleRegistrator.Register<ConfigProvidingClientServicesModule>();
            moduleRegistrator.Register<RealTimeFrameProvidingClientServicesModule>();
            moduleRegistrator.Register<CommonConfigModule<Services.GateCommonConfigController>>();
            moduleRegistrator.Register<ClientFrameworkFacadeModule>();
            moduleRegistrator.Register<GuiModule>();
            moduleRegistrator.Register<GateAppModeModule>();
            moduleRegistrator.Register<ServerAvailabilityModule>();
        }

        public override void RegisterServices(ServiceRegistry2 serviceRegistrator, ExecutionContext environment)
        {
            serviceRegistrator.Register<IServiceBuilderFactory, ServiceBuilderFactory>();
            // GateCommonConfigController is bound here as ICommonConfigController and is also the
            // type argument of the generic CommonConfigModule registered above; AppConstructor
            // resolves this interface twice.
            serviceRegistrator.Register<ICommonConfigController, Gate.VideoBridge.Services.GateCommonConfigController>();
            serviceRegistrator.Register<IAppMode, GateAppMode>();
            // AppConstructor casts the resolved IRtChannelsProvider back to RtChannelsProvider, so
            // this binding must stay on that concrete class or the cast throws.
            serviceRegistrator.Register<IRtChannelsProvider, RtChannelsProvider>();
            // A single modifier instance, built with true, is registered so every resolver of
            // ISingleServerConfigReader gets this same object.
            ISingleServerConfigReader singleServerConfigReader = new SingleServerConfigModifier(true);
            serviceRegistrator.RegisterInstance<ISingleServerConfigReader>(singleServerConfigReader);
            serviceRegistrator.Register<IClientFrameworkInitParamsSupplier, ClientFrameworkInitParamsSupplier>();
            serviceRegistrator.Register<IClientConfigRootPathProvider, ClientConfigRootPathProvider>();
        }
    }
}
