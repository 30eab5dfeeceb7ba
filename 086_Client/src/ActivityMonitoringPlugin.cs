using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;

[Guid("C1E048A3-362B-4902-B588-51EA50A4B497")]
public class ActivityMonitoringPlugin : IPlugin
{
    /// <summary>
    /// Set in Initialize; null until the host has initialised the plugin.
    /// </summary>
    public static IMcLogger Logger { get; private set; }
    public Guid Id { get { return new Guid("C1E048A3-362B-4902-B588-51EA50A4B497"); } }
    public string Name { get { return Localization.Strings.Plugins.ActivityMonitoring.PluginName; } }
    public string Vendor { get { return "Macroscop SDK"; } }

    public void Initialize(IPluginHost host)
    {
        Logger = host.GetLogManager().GetLogger("ActivityMonitoring");

        // Registers the settings client and a live video visualiser bound to this plugin Id.
        host.RegisterAnalystClient(typeof(AnalystClient));
        host.RegisterRTVisualizer(typeof(Visualiser), new List<Guid> { Id });
    }
}
