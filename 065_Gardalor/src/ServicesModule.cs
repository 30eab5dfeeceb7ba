/// <summary>
/// Registers nine service interfaces with their implementing types in the component registry, while
/// ConfigureRegistrations adds nothing. IArchiveEventsReader maps straight to ArchiveEventsService
/// here, even though ArchiveReaderFactory also creates that type itself.
/// </summary>
public class ServicesModule : ComponentModule
{
	public override void ConfigureRegistrations(IRegistrationBuilder builder, IComponentContext context)
	{
	}

	public override void RegisterComponents(IComponentRegistry registry, IComponentContext context)
	{
		registry.RegisterType<IArchiveClient, ArchiveIntervalsService>();
		registry.RegisterType<IArchiveFramesReceiverFactory, RemoteArchiveService>();
		registry.RegisterType<IClientServiceFactory, ClientServiceFactory>();
		registry.RegisterType<IServerConnectionService, ArchiveSourceProvider>();
		registry.RegisterType<Gardalor.Archiving.IArchiveEventsReader, ArchiveEventsService>();
		registry.RegisterType<IArchiveReaderFactory, ArchiveReaderFactory>();
		registry.RegisterType<IAuxiliaryService, AuxiliaryService>();
		registry.RegisterType<IAuxiliaryProvider, AuxiliaryProvider>();
		registry.RegisterType<IServerUrlRegistry, ServerUrlsRegistry>();
	}
}
