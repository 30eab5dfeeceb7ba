/*
 * Registers the queue-counter plugin with the host. Initialize first passes the host to
 * PluginContext, then registers the settings client type, a real-time visualiser for a one-entry
 * channel-id list, and the report type.
 */
using Gardalor;
using System;
using System.Collections.Generic;

[System.Runtime.InteropServices.Guid("35FC4843-AE5F-4954-8C38-B899224ED576")]
internal sealed class QueueCounterClientPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("35FC4843-AE5F-4954-8C38-B899224ED576"); }
    }

    public string Name
    {
        get { return Localization.Strings.Plugins.QueueCounter.QueueCounterPluginName; }
    }

    public string Vendor
    {
        get { return "Contoso Video Works"; }
    }

    public void Initialize(IPluginHost host)
    {
        PluginContext.Initialize(host);

        host.RegisterAnalystClient(typeof(VideoAnalystClient));

        // The visualiser's channel list holds one Guid, the same value as Id and the class's Guid
        // attribute.
        var channelIds = new List<Guid> { Guid.Parse("35FC4843-AE5F-4954-8C38-B899224ED576") };

        host.RegisterRTVisualizer(typeof(RealTimeVisualiser), channelIds);
        host.RegisterReport(typeof(QueueCounter.Client.GUI.Report.QueueCounterReport));
    }
}
