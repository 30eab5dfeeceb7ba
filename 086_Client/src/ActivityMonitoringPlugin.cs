/*
 * Registers the activity monitoring analyst client and its real-time visualiser with the plugin
 * host. It also exposes a static logger, which Initialize fills before the registered types run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;

[Guid("C1E048A3-362B-4902-B588-51EA50A4B497")]
public class ActivityMonitoringClientPlugin : IPlugin
{
    public static IMcLogger Logger { get; private set; }
    public Guid Id { get { return new Guid("5E0F3C2A-7B1D-4C8E-9A6F-2D4B8E1C7A93"); } }
    public string Name { get { return Localization.Strings.Plugins.ActivityMonitoring.PluginName; } }
    public string Vendor { get { return "Macroscop SDK"; } }

    public void Initialize(IPluginHost host)
    {
        Logger = host.GetLogManager().GetLogger("ActivityMonitoring");

        host.RegisterAnalystClient(typeof(AnalystClient));
        // This GUID matches the one on AnalystClient and Visualiser.PluginId, which ties the
        // overlay to this analyst's channel settings.
        host.RegisterRTVisualizer(typeof(Visualiser), new List<Guid> { new Guid("C1E048A3-362B-4902-B588-51EA50A4B497") });
    }
}
