/*
 * Plugin entry point that sets up a named logger for PluginLog and then registers
 * ThermalAlarmVisualiser as the real-time visualizer for the thermal alarm analyst.
 */
using System;
using System.Collections.Generic;

using Gardalor;

public class ThermalAlarmsPlugin : IPlugin
{
    public Guid Id      => new Guid("DEF1D360-63D6-4668-802E-1EEE299EBB44");
    public string Name  => "Thermal alarms plugin";
    public string Description => string.Empty;
    
    public void Initialize(IPluginHost host)
    {
        var logManager = host.GetLogManager();
        // The logger is created and then fetched under the same name. Until PluginLog.Logger is
        // assigned here, every PluginLog call does nothing.
        logManager.CreateLogger("ThermalAlarmsAnalystVisualizer");
        PluginLog.Logger = logManager.GetLogger("ThermalAlarmsAnalystVisualizer");

        var plugins = new List<Guid>
        {
            AnalystIds.ThermalAlarmAnalystId
        };

        host.RegisterRTVisualizer(typeof(ThermalAlarmVisualiser), plugins);
    }
}
