/*
 * Registers the smoke and fire detector plugin with the host by storing the host's app info in a
 * shared static field and registering four external event types.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

[Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
public class SmokeFireDetectorPlugin : IPlugin
{
    public Guid Id
    {
        // Matches the class's Guid attribute, so change both together.
        get { return new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220"); }
    }

    public string Name
    {
        get { return Localization.Strings.Plugins.SmokeFireDetector.PluginName + ". Common."; }
    }

    public string SystemName
    {
        get { return "Macroscop"; }
    }


    public void Initialize(IPluginHost host)
    {
        // Set before the events are registered.
        AppInfoHolder.AppInfo = host.GetAppInfo();

        host.RegisterExternalEvent(typeof (SmokeFireDetectorLogic.SmokeAlarmEvent));
        host.RegisterExternalEvent(typeof (SmokeFireDetectorLogic.SmokeVisualisatorEvent));
        host.RegisterExternalEvent(typeof (SmokeFireDetectorLogic.FireAlarmEvent));
        host.RegisterExternalEvent(typeof (SmokeFireDetectorLogic.FireVisualisatorEvent));

    }
}
public static class AppInfoHolder
{
    /// <summary>
    /// Null until Initialize runs.
    /// </summary>
    public static Gardalor.IPluginAppInfo AppInfo;
}
