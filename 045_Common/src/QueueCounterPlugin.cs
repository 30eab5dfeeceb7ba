/*
 * Plugin entry point for the host. When the host calls Initialize, host services are first copied
 * into the static QueueCounterPluginHostContext, and then five event types are registered as
 * external events. Other code reads AppInfo, LogManager and PluginHostFactory from that static
 * context, and those values stay null until Initialize has run.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Localization;
using Strings = Localization.Strings;
using QueueCounter.Common;
using QueueCounter.Common.Events;

[Guid("b2cf10dc-70e2-49a8-a88e-4dada259e575")]
internal sealed class QueueCounterCommonPlugin : IPlugin
{
    /// <summary>
    /// Matches the Guid attribute on the class.
    /// </summary>
    public Guid Id => new Guid("b2cf10dc-70e2-49a8-a88e-4dada259e575");

    public string Name => Strings.Plugins.QueueCounter.QueueCounterPluginName;

    public string Vendor => "Example Vendor Ltd";

    public void Initialize(IPluginHost host)
    {
        // Runs first so the shared context is set before any events are registered.
        QueueCounterPluginHostContext.Setup(host);

        host.RegisterExternalEvent(typeof(QueueCountEvent));
        host.RegisterExternalEvent(typeof(VisualizationEvent));
        host.RegisterExternalEvent(typeof(QueueCountAlertEvent));
        host.RegisterExternalEvent(typeof(ModuleNotInstalledEvent));
        host.RegisterExternalEvent(typeof(NnEngineNotInitializedEvent));
    }
}

public static class QueueCounterPluginHostContext
{
    private static IPluginAppInfo _appInfo;
    private static IMcLogMgr _logManager;
    private static IPluginHostFactory _pluginHostFactory;

    public static IPluginAppInfo AppInfo { get => _appInfo; private set => _appInfo = value; }
    public static IMcLogMgr LogManager { get => _logManager; private set => _logManager = value; }
    public static IPluginHostFactory PluginHostFactory { get => _pluginHostFactory; private set => _pluginHostFactory = value; }

    public static void Setup(IPluginHost host)
    {
        AppInfo = host.GetAppInfo();
        LogManager = host.GetLogManager();
        PluginHostFactory = host.CreatePluginHostFabric();
    }
}
