/*
 * Plugin entry point that the host discovers by its GUID. Initialize hands the host to
 * PluginServices and then registers the plugin's external event types with it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using HardHatDetection.Common.Events;

[Guid("C06A8906-7E9B-446B-B0DC-2D9FF537919C")]
internal sealed class HardHatDetectionPlugin : IPlugin
{
    /// <summary>
    /// Returns the same GUID as the class attribute, so both identifications stay consistent.
    /// </summary>
    public Guid Id => new Guid("C06A8906-7E9B-446B-B0DC-2D9FF537919C");

    public string Name => "HardHatDetection.Common";

    public string Company => "Example Vendor Ltd";

    public void Initialize(IPluginHost host)
    {
        PluginServices.InitializeHost(host);
        host.RegisterExternalEvent(typeof(TrajectoryStateVisualizationEvent));
        host.RegisterExternalEvent(typeof(HardHatDetectionAlertEvent));
        host.RegisterExternalEvent(typeof(ModuleNotInstalledEvent));
        host.RegisterExternalEvent(typeof(NnEngineNotInitializedEvent));
    }
}
