/*
 * Registers AreaPeopleCountingPluginVisualizer with the host as the real-time visualizer for one
 * module, the built-in area people counter event identified by its Guid.
 */
using System;
using System.Collections.Generic;
using Gardalor;

internal class AreaPeopleCountingPlugin : IPlugin {
    public Guid Id => new Guid("F98BC486-841A-41FD-8796-E35B35BBE887");
    public string Name => "Area people counting plugin";
    public string Description => string.Empty;
    public void Initialize(IPluginHost host) {
        var moduleGuids = new List<Guid>{ PluginIds.CameraBuiltInAreaPeopleCounterEventGuid };
        host.RegisterRTVisualizer(typeof(AreaPeopleCountingPluginVisualizer), moduleGuids);
    }
}
