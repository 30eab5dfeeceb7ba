/*
 * Static holder for the application info, log manager and host factory taken from the plugin host.
 * InitializeHost must run before LogManager or PluginHostFactory is read, because their getters
 * return the fields unchecked and give null until then.
 */
using Gardalor;

public static class SmokeFireHostContext
{
    public static IPluginAppInfo? AppInfo;

    private static IMcLogMgr? _log;

    public static IMcLogMgr LogManager
    {
        get => _log!;
        private set => _log = value;
    }

    private static IPluginHostFactory? _hostFabric;
    public static IPluginHostFactory PluginHostFactory
    {
        get => _hostFabric!;
        private set => _hostFabric = value;
    }

    /// <summary> Вызывается один раз при инициализации плагина. </summary>
    public static void InitializeHost(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
        PluginHostFactory = host.CreatePluginHostFabric();
    }
}
