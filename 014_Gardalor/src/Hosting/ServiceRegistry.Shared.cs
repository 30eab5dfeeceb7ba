/// <summary>
/// The process-wide services the server adds while it starts (its issue notifiers): each is kept under its contract
/// for as long as the process runs (one of each class under a contract: a later one of the same class replaces it).
/// </summary>
public partial class ServiceRegistry
{
	private static readonly ServiceRegistry2 SharedServices = new ServiceRegistry2();

	public static void AddShared<TContract>(TContract instance)
	{
		SharedServices.RegisterInstance(instance);
	}
}
