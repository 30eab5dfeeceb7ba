using Gardalor;

/// <summary>The hard hat client's log: made from the host's log manager when the plug-in starts (Initialize); until
/// then Instance() is null.</summary>
static class LogProvider
{
    const string LoggerName = "HardHatDetection.Client";

    static IMcLogger _logger;

    public static void Initialize(IPluginHost host)
    {
        var logManager = host.GetLogManager();
        logManager.CreateLogger(LoggerName);
        _logger = logManager.GetLogger(LoggerName);
    }

    public static IMcLogger Instance()
    {
        return _logger;
    }
}
