/// <summary>
/// The server process's load for the server info (ServerInfoFactory): the monitor of the server's platform services,
/// handed over when the server starts (Initialize); each GetPerformServerInfo samples it.
/// </summary>
public static class PerformanceInfoHelper
{
    private static volatile PerformanceMonitor _monitor;

    public static void Initialize(PerformanceMonitor monitor)
    {
        _monitor = monitor;
    }

    public static bool IsInitialized()
    {
        return _monitor != null;
    }

    public static PerformanceServerInfo GetPerformServerInfo()
    {
        return PerformanceMapper.ToPerformanceServerInfo(_monitor.GetSample());
    }
}
