/// <summary>
/// The server's archive: the one drives service that the archive's parts and the drive requests share, and the
/// archive infos of the system's servers, and the features the licence leaves out of the archive's thinning plans.
/// </summary>
public class ArchiveModule : RegistrationModule
{
	public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
	{
		registry.Register<ArchiveDrivesService, ArchiveDrivesService>();
		registry.Register<IArchiveServerInfoSource, ArchiveServerInfoSource>();
		// Archive thinning is a feature the licence gives; until a licence says so it is left out.
		registry.RegisterInstance(new ArchiveQueue(true));
	}
}
