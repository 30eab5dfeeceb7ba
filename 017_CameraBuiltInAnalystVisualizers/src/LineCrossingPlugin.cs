/*
 * Registers LineCrossingVisualiser2 as the real-time visualizer for the single line-crossing
 * virtual unit id when the host initializes the plugin, under a fixed Guid and name with an empty
 * description.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.GUI;

public class LineCrossingPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("3E55966B-919D-4563-B173-08EDE32C4D25"); }
    }

    public string Name
    {
        get { return "Line Crossing Detection"; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        var unitIds = new List<Guid> {PluginIds.LineCrossingVitualUnitId};
        host.RegisterRTVisualizer(typeof(LineCrossingVisualiser2), unitIds);
    }
}
