/*
 * Registers this module's services with the container, binding each implementation under its
 * interface or base type. ConfigureTypes adds nothing to the type registry.
 */
using Gardalor;


public class ServicesModule : ServiceModuleBase
{
    public override void ConfigureTypes(TypeRegistry registry, ApplicationFeatures features)
    {
    }

    public override void RegisterServices(ContainerBuilder builder, ApplicationFeatures features)
    {
        builder.RegisterInstance<IArchiveIntervalsService, ArchiveIntervalsService>();
        builder.RegisterInstance<ArchiveFramesReceiverFabric, RemoteArchiveService>();
        builder.RegisterInstance<ICrossCameraTrackingFactory, CrossCameraTrackingService2>();
        builder.RegisterInstance<IServiceFactory, ServiceFactory>();
        builder.RegisterInstance<IRemoteArchivesHelper, ArchiveSourceService>();
        // ArchiveEventsService, registered here, is what hands out ArchiveEventsReader instances.
        builder.RegisterInstance<IArchiveEventsProvider, ArchiveEventsService>();
    }

    public ServicesModule()
    {
    }
}
