/*
 * Plugin entry point for the host: Id, Name and Vendor identify it, and Initialize first stores
 * the host's services in the static PluginHostContext, then registers the six event types the
 * plugin raises.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor;
using MaskDetection.Common;
using MaskDetection.Common.Events;

/// <summary>
/// Плагин для блока детекции людей в масках
/// </summary>
[Guid("6BD43794-EB8D-4531-BDA2-1660793BD025")]
sealed internal class MaskDetectionPlugin : IPlugin
{
    public Guid Id
    {
        // Matches the value in the class's Guid attribute.
        get { return new Guid("6BD43794-EB8D-4531-BDA2-1660793BD025"); }
    }

    public string Name
    {
        get { return "MaskDetection.Common"; }
    }

    public string Vendor
    {
        get { return "Acme Vision, LLC"; }
    }

    public void Initialize(IPluginHost host)
    {
        PluginHostContext.InitializeHost(host);
        host.RegisterExternalEvent(typeof(MaskDetectionVisualizationEvent));
        host.RegisterExternalEvent(typeof(MaskDetectionAlertEvent));
        host.RegisterExternalEvent(typeof(ModuleNotInstalled));
        host.RegisterExternalEvent(typeof(NnEngineNotInitializedEvent));
        host.RegisterExternalEvent(typeof(MaskDetectionDebugTrajEvent));
        host.RegisterExternalEvent(typeof(FpsEvent));
    }
}
