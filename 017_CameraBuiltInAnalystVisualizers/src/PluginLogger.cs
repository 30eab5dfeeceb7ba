/*
 * Holds one static logger for the plug-ins and wraps its calls; every wrapper does nothing while
 * Logger is null, so logging before initialization is silently dropped.
 */
using Gardalor;

public static class PluginLogger
{
    /// <summary>
    /// Public and settable, so a plug-in may assign its own named logger directly instead of
    /// calling Initialize.
    /// </summary>
    public static IMcLogger Logger;

    /// <summary>The crowd counter client's log, made under its plug-in's name.</summary>
    public static void Initialize(IPluginHost host)
    {
        var logManager = host.GetLogManager();
        logManager.CreateLogger("CrowdCounterClient");
        Logger = logManager.GetLogger("CrowdCounterClient");
    }

    public static IMcLogger GetLogger()
    {
        return Logger;
    }

    public static void LogException2(System.Exception ex, string message)
    {
        Logger?.LogException(ex, message);
    }

    public static void LogError2(string message)
    {
        Logger?.LogError(message);
    }

    public static void LogDebug2(string message)
    {
        Logger?.LogDebug(message);
    }

    public static void LogInfo2(string message)
    {
        Logger?.LogInfo(message);
    }
}
