/*
 * Registers the queue-counting pieces with the plugin host when Initialize is called: the analyst,
 * a real-time visualiser bound to that analyst, three external event types and the report. The
 * same GUID is used by the class attribute, by Id and by the report.
 */
using System;
using System.Collections.Generic;
using Localization;
using Strings = Localization.Strings;

[System.Runtime.InteropServices.Guid("AFB97843-1E21-432D-92D7-B7A8E271B321")]
class QueueCounterAnalystPlugin : Gardalor.IPlugin
{
    public Guid Id
    {
        get { return new Guid("AFB97843-1E21-432D-92D7-B7A8E271B321"); }
    }

    public string Name
    {
        get { return Strings.Plugins.CrowdCounter.CrowdCounterPluginName; }
    }

    public string VendorName
    {
        get {return "Brirarel";}
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        // App info goes into the shared PluginContext first, before any of the registrations
        // below.
        PluginContext.AppInfo = host.GetAppInfo();

        host.RegisterAnalyst(typeof(QueueCounterPlugin));

        // The visualiser is bound to the analyst through the analyst type's GUID, which Type.GUID
        // takes from its Guid attribute when one is present.
        var analysts = new List<Guid>
        {
            typeof(QueueCounterPlugin).GUID
        };

        host.RegisterRTVisualizer(typeof(QueueCounterVisualiser), analysts);

        host.RegisterExternalEvent(typeof(QueueCounter.Common.QueueCountEvent));
        host.RegisterExternalEvent(typeof(QueueCounter.Common.QueueCountAlertEvent));
        host.RegisterExternalEvent(typeof(QueueCounter.QueueCountVisEvent));
        host.RegisterReport(typeof(QueueCounter.GUI.Report.QueueCounterReport));
    }
}
