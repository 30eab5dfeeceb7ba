/*
 * Static helpers that pass errors, exceptions logged at info level, and plain info messages to a
 * single logger named "OnvifServerErrors".
 */
using Gardalor;

internal static class ServerErrorLog
{
    #region For Access
    public static void LogError(System.Exception x, string message)
    {
        Logger.LogException(x, message);
    }

    public static void LogInfoWithException(System.Exception x, string message)
    {
        Logger.LogInfoException(x, message);
    }

    public static void LogInformation(string message)
    {
        Logger.LogInfo(message);
    }
    #endregion

    /// <summary>
    /// Set once during static initialization of the class, and every helper above writes through
    /// it.
    /// </summary>
    private static readonly IMcLogger Logger = LoggerFactory.GetLogger("OnvifServerErrors");
}
