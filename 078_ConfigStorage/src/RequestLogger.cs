/// <summary>
/// The HTTP API's log ("HttpApi", as HttpLog writes it) of what went wrong with a request, named by its processor
/// (PlateEventsExportProcessor).
/// </summary>
internal static class RequestLogger
{
    public static void LogWarning(object processor, string message)
    {
        LoggerFactory.GetLogger("HttpApi").LogInfo(processor + ": " + message);
    }

    public static void LogError(object processor, string message)
    {
        LoggerFactory.GetLogger("HttpApi").LogError(processor + ": " + message);
    }
}
