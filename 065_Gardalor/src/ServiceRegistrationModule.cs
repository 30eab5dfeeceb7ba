/*
 * Maps six service interfaces to their implementations in the component registry, while Initialize
 * adds nothing. ArchiveFramesReceiverFabric and IClientNetworkSystemFabric are both registered
 * here, so the fabric's receiver dependency comes from this module.
 */
using Gardalor;

public class ServiceRegistrationModule : ComponentModule
{
    public override void Initialize(ContainerBuilder builder, ComponentContext context)
    {
    }

    public override void RegisterServices(ComponentRegistry registry, ComponentContext context)
    {
        registry.Register<IChannelService, ChannelService>();
        registry.Register<ArchiveFramesReceiverFabric, FrameReceiverFabric>();
        registry.Register<IAnalysisServiceFactory, AnalysisServiceFactory>();
        registry.Register<IServiceFactory, ServiceFactory>();
        registry.Register<IClientNetworkSystemFabric, ClientNetworkSystemFabric>();
        registry.Register<IEventRouter, RemoteArchiveService>();
    }
}
