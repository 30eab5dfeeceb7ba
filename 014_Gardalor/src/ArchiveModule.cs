/// <summary>
/// The server's archive: the one drives service that the archive's parts and the drive requests share, and the
/// archive infos of the system's servers.
/// </summary>
public class ArchiveModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<ArchiveDrivesService, ArchiveDrivesService>();
		registry.Register<IArchiveServerInfoSource, ArchiveServerInfoSource>();
	}
}
