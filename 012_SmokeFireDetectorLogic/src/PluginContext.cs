using Gardalor;

/// <summary>
/// Класс для хранения контекста плагина
/// </summary>
public static class PluginContext
{
    // Инфомация о плагине.
    public static IPluginAppInfo AppInfo;
    public static IMcLogMgr LogManager { get; private set; }
    public static IPluginHostFactory HostFactory { get; private set; }

    /// <summary>
    /// Must run before the members are read, as they stay null until then; calling again replaces
    /// all three.
    /// </summary>
    public static void InitializeContext(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
        HostFactory = host.CreatePluginHostFabric();
    }
}
