/// <summary>
/// Holds the service name as a compile-time constant for shared use.
/// </summary>
public static class ServiceConstants
{
	public const string ServiceName = "GateBridge";
}
