/// <summary>
/// Whether the debug lines (the multicast packet statistics) are left out: they are written only while debug
/// logging is on.
/// </summary>
public static partial class ErrorReporter
{
	public static bool IsDebugLogDisabled()
	{
		return !LogSettings.IsDebugLogging;
	}
}
