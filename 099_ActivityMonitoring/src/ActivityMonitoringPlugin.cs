/*
 * Registers the activity monitoring parts with the plugin host when the host calls Initialize: one
 * analyst, a real-time visualiser attached to that analyst, four external event types and a staff
 * activity report. Id returns the same GUID as the class's Guid attribute.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using ActivityMonitoring.Common;

[Guid("C1E048A3-362B-4902-B588-51EA50A4B497")]
public class ActivityMonitoringServerPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("C1E048A3-362B-4902-B588-51EA50A4B497"); }
    }

    public string Name
    {
        get { return Localization.Strings.Plugins.ActivityMonitoring.PluginName; }
    }

    public string SdkName
    {
        get { return "Macroscop SDK"; }
    }

    public void Initialize(IPluginHost host)
    {
        host.RegisterAnalyst(typeof(ActivityMonitoringAnalyst));
        // The visualiser is registered against a list of analyst GUIDs. Here the list holds only
        // the analyst type's GUID, so the visualiser is tied to that analyst.
        List<Guid> analystIds = new List<Guid>();
        analystIds.Add(typeof(ActivityMonitoringAnalyst).GUID);
        host.RegisterRTVisualizer(typeof(ActivityMonitoringVisualiser), analystIds);
        host.RegisterExternalEvent(typeof(ActivityMonitoringActiveEvent));
        host.RegisterExternalEvent(typeof(ActivityMonitoringInactiveEvent));
        host.RegisterExternalEvent(typeof(ActivityMonitoringVisualisatorEvent));
        host.RegisterExternalEvent(typeof(ActivityMonitoringReportEvent));
        host.RegisterReport(typeof(ActivityMonitoring.GUI.Report.StaffActivityReport));
    }
}
