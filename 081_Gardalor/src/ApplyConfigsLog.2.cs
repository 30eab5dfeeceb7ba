/// <summary>
/// Holds one diagnostics logger for the ApplyConfigs category, created once in the static
/// constructor.
/// </summary>
internal static class ApplyConfigsLog
{
	public static readonly Gardalor.IMcLogger Logger;

    static ApplyConfigsLog()
    {
	    Logger = LoggerFactory.GetDiagnosticsLogger("ApplyConfigs");
    }
}
