/// <summary>
/// The services of the platform the server runs on, as the configuration store's plug-in takes them
/// (PlatformServicesProvider gives them): the clock the store's time is set on.
/// </summary>
public interface IPlatformServicesProvider
{
	ISystemTimeSetter GetTimeProvider();
}
