/*
 * Keeps host services in static properties that only InitializeHost sets; they are null until it
 * runs.
 */
using Gardalor;

public static class PluginServices
{
    #region Public Properties
    public static IPluginAppInfo AppInfo { get; private set; }
    public static IMcLogMgr LogManager { get; private set; }
    public static IPluginHostFactory HostFactory { get; private set; }
    #endregion

    /// <summary>
    /// Each call overwrites all three values from the given host.
    /// </summary>
    public static void InitializeHost(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
        HostFactory = host.CreatePluginHostFabric();
    }
}
