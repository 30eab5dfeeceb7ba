using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.Monitoring;
using Gardalor.MonitoringServer.Classes;
using Gardalor.MonitoringServer.Classes.XmlQueryProcessors;

namespace Gardalor.MonitoringServer
{
    /// <summary>
    /// The monitoring server's modules: the frame module (the decoding service, over the channels of the watched
    /// servers' configuration), the monitoring behaviours, the client behaviour, and its request processors: the
    /// system state and the monitoring settings (read and applied) for its clients, the XML queries, "all" and the
    /// agents' pushes.
    /// </summary>
    internal class MonitoringServerModule : RegistrationModule
    {
        public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
        {
            registry.Register<FrameModule>();
        }

        public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
        {
            registry.Register<ICommonConfigReader, WatchedConfigReader>();
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.RegisterInstance<IFrameDecodingService>(new SyncDecoder(registry.Resolve<IDecoderFactory>(),
                registry.Resolve<IChannelsConfigReader>(), ChannelStreamTypes.VideoAndRecord));
            registry.Register<IMonitoringBehaviour, DefaultMonitoringBehaviour>();
            registry.Register<IXmlProcessorBehaviour, DefaultXmlProcessorBehaviour>();
        }

        public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
        {
            registry.Register<SystemStateRequestProcessor>();
            registry.Register<MonitoringCommonConfigRequestProcessor>();
            registry.Register<ApplyMonitoringCommonConfigRequestProcessor>();
            registry.Register<RawAllRequestProcessor>();
            registry.Register<MonitoringXmlRequestProcessor>();
            registry.Register<MonitoringApiRequestProcessor>();
        }
    }
}
