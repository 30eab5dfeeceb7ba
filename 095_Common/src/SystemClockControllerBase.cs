/// <summary>
/// The platform's system clock as the platform services give it (PlatformServicesProvider.SystemClock).
/// </summary>
internal abstract class SystemClockControllerBase
{
}
