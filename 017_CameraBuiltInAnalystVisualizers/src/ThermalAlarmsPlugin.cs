/*
 * Creates a logger named for the thermal alarm visualizer, stores it in the shared PluginLogger,
 * then registers Visualizer as the realtime visualizer for the thermal alarm analyst only.
 */
using System;
using System.Collections.Generic;
using Gardalor;

public class ThermalAlarmsPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("DEF1D360-63D6-4668-802E-1EEE299EBB44"); }
    }

    public string Name
    {
        get { return "Thermal alarms plugin"; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public void Initialize(IPluginHost host)
    {
        // регистрируем логгер
        var logManager = host.GetLogManager();
        logManager.CreateLogger("ThermalAlarmsAnalystVisualizer");
        // Assigned directly rather than through PluginLogger.Initialize, which would use a
        // different log name.
        PluginLogger.Logger = logManager.GetLogger("ThermalAlarmsAnalystVisualizer");

        var supportedAnalysts = new List<Guid> { PluginIds.ThermalAlarmAnalyst };
        host.RegisterRTVisualizer(typeof(Visualizer), supportedAnalysts);
    }
}
