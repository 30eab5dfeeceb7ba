/// <summary>
/// The process-wide services the server adds while it starts (its issue notifiers): each is kept under its contract
/// for as long as the process runs, several under one contract.
/// </summary>
public partial class ServiceRegistry
{
	private static readonly ServiceRegistry2 SharedServices = new ServiceRegistry2();

	public static void AddShared<TContract>(TContract instance)
	{
		SharedServices.RegisterInstance(instance);
	}
}
