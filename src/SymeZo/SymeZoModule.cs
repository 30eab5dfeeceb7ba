/*
 * Wires the gateway into the module system. RegisterModules pulls in logging, security,
 * configuration, local config providing, video processing and the gateway's common config reader.
 * RegisterServices binds the request validator, a shared server config reader, the real-time
 * channel provider and the HLS archive frames receiver. RegisterProcessors lists the request
 * processors the gateway serves, including SetNewConfigRequestProcessor, which is how config
 * pushes reach GatewayServerBuilder.
 */
using IRequestValidator = Gardalor.ClientServer.RequestValidator;

namespace SymeZo
{
    using Gardalor;
    using Gardalor.Config;
    using Gardalor.Config.Base;
    using Gardalor.Config.ConfigProviding;
    using Gardalor.ConfigProviding;
    using Gardalor.RealTimeFrameProviding;
    using ClientServer;

    internal class SymeZoModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry moduleRegistrator, ExecutionContext environment)
        {
            moduleRegistrator.Register<LoggingModule>();
            moduleRegistrator.Register<SecurityModule>();
            moduleRegistrator.Register<Modules.Configuration.ConfigurationModule>();
            moduleRegistrator.Register<Modules.LocalConfigProviding.LocalConfigProvidingModule>();
            moduleRegistrator.Register<Modules.Server.VideoProcessing.VideoProcessingModule>();
            moduleRegistrator.Register<CommonConfigModule<GatewayCommonConfigReader>>();
        }

        public override void RegisterServices(
            ServiceRegistry2 serviceRegistrator,
            ExecutionContext environment)
        {
            // The locator of the gateway's processors (ClientServerMgr) makes each over the gateway's services.
            serviceRegistrator.RegisterInstance<IServiceLocator>(serviceRegistrator);
            serviceRegistrator.Register<IRequestValidator, DefaultRequestValidator>();
            // A single instance is registered under the reader interface, so every resolution of
            // ISingleServerConfigReader gets this same object.
            var serverConfigReader = new SingleServerConfigModifier(true);
            serviceRegistrator.RegisterInstance<ISingleServerConfigReader>(serverConfigReader);
            serviceRegistrator.Register<IRtChannelsProvider, GatewayRtChannelProvider>();
            // Also registered under its own type, because GatewayServerBuilder resolves
            // GatewayRtChannelProvider by its concrete type.
            serviceRegistrator
                .Register<GatewayRtChannelProvider, GatewayRtChannelProvider>();
            // The archive of the gateway's channels is their servers'.
            serviceRegistrator.Register<ArchiveFramesReceiverFabric, Hls.HlsArchiveFramesReceiverFabric>();
        }

        public override void RegisterProcessors(
            ProcessorRegistry requestProcessorRegistrator, ExecutionContext environment)
        {
            // The gateway's processors one by one: the one library also holds the main server's raw processors of the
            // same request names, which the gateway's assembly did not.
            requestProcessorRegistrator.Register<RequestProcessors.HlsRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.FlvRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.RawCommonVideoRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.MobileCommonVideoRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.SiteVideoRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.EventsRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.ArchiveFragmentsChannelRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.HttpChannelStatusOnGatewayRequestProcessor>();
            requestProcessorRegistrator.Register<RequestProcessors.CrossDomainRequestProcessor>();
            requestProcessorRegistrator.Register<SetNewConfigRequestProcessor>();
        }
    }
}
