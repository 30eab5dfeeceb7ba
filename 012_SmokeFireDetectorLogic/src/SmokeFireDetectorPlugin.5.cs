/*
 * Plugin entry point that reports a fixed identity, name and platform, and in Initialize stores
 * the host's app info in the shared AppInfoHolder, then registers four external event types for
 * smoke and fire alarms and visualisators.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using SmokeFireDetectorLoc = Localization.Strings.Plugins.SmokeFireDetector;

[Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
public class SmokeFireDetectorPlugin : IPlugin
{
    public Guid Id
    {
        get
        {
            // Builds the same GUID value that the Guid attribute on the class carries.
            return new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");
        }

    }

    public string Name
    {
        get
        {
            return SmokeFireDetectorLoc.PluginName + ". Common.";
        }
    }

    public string PlatformName 
    {
        get
        {
            return "Macroscop";
        }
    }

    public void Initialize(IPluginHost host)
    {
        // Until Initialize runs, AppInfoHolder.AppInfo keeps its default null value.
        AppInfoHolder.AppInfo = host.GetAppInfo();

        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.SmokeAlarmEvent));
        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.SmokeVisualisatorEvent));
        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.FireAlarmEvent));
        host.RegisterExternalEvent(typeof(SmokeFireDetectorLogic.FireVisualisatorEvent));
    }
}
