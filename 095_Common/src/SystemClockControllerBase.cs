/// <summary>
/// The platform's system clock as the platform services give it (PlatformServicesProvider.SystemClock).
/// </summary>
public abstract class SystemClockControllerBase
{
}
