/*
 * Registers one real-time visualizer type, AreaAnalystVisualiser, for three virtual unit ids when
 * the host initializes the plugin, under a fixed Guid and name with an empty description.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.GUI;
using CameraBuiltInAnalystVisualizers;

class CameraAreaAnalystPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("F4F069C4-1909-4A1D-B120-B6B7357B75B7"); }
    }

    public string Name
    {
        get { return "Camera area analyst plugin"; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        // The same visualizer type serves every unit id in this list.
        var unitIds = new List<Guid>() { PluginIds.CameraPathAnalystVirtualUnitId, PluginIds.CameraObjectCounterVirtualUnitId, PluginIds.CameraCarCounterVirtualUnitId };
        host.RegisterRTVisualizer(typeof(AreaAnalystVisualiser), unitIds);
    }
}
