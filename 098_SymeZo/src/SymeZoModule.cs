namespace SymeZo
{
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Config.Base;
    using Gardalor.Config.ConfigProviding;
    using Gardalor.ConfigProviding;
    using Gardalor.RealTimeFrameProviding;
    using ClientServer;

    internal class SymeZoModule : GenericModule
    {
        public override void RegisterSubModules(IModuleRegistrator moduleRegistrator, IEnvironment environment)
        {
            moduleRegistrator.RegisterModule<Modules.Logging.LoggingModule>();
            moduleRegistrator.RegisterModule<Modules.Security.SecurityModule>();
            moduleRegistrator.RegisterModule<Modules.Configuration.ConfigurationModule>();
            moduleRegistrator.RegisterModule<Modules.LocalConfigProviding.LocalConfigProvidingModule>();
            moduleRegistrator.RegisterModule<Modules.Server.VideoProcessing.VideoProcessingModule>();
            moduleRegistrator.RegisterModule<CommonConfigModule<GatewayCommonConfigReader>>();
        }

        public override void RegisterServices(
            IServiceRegistrator serviceRegistrator,
            IEnvironment environment)
        {
            serviceRegistrator.RegisterService<IRequestValidator, DefaultRequestValidator>();
            var serverConfigReader = new SingleServerConfigReader();
            serviceRegistrator.RegisterSingletonService<ISingleServerConfigReader>(serverConfigReader);
            serviceRegistrator.RegisterService<IRtChannelsProvider, GatewayRtChannelProvider>();
            serviceRegistrator
                .RegisterInterfacedSingletonService<GatewayRtChannelProvider, GatewayRtChannelProvider>();
        }

        public override void RegisterRequestProcessors(
            IRequestProcessorRegistrator requestProcessorRegistrator, IEnvironment environment)
        {
            requestProcessorRegistrator.RegisterRawRequestAssembly(
                typeof(CommonVideoChannelRequestProcessor).Assembly);
        }
    }
}
