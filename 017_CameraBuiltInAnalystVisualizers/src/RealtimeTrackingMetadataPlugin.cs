/*
 * Registers TrackingVisualizerPlugin as the realtime visualizer for the realtime tracking metadata
 * analyst alone; unlike the thermal alarms plug-in, it sets up no logger.
 */
using System;
using System.Collections.Generic;
using Gardalor;

public class RealtimeTrackingMetadataPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("18021D3C-F461-4FEC-9398-93366A177BC3"); }
    }

    public string Name
    {
        get { return "Realtime Tracking Metadata"; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        var supportedAnalysts = new List<Guid> { PluginIds.RealtimeTrackingMetadataAnalyst };
        host.RegisterRTVisualizer(typeof(TrackingVisualizerPlugin), supportedAnalysts);
    }
}
