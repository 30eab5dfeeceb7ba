/*
 * Registers the tracker plugin's parts with the host: TrackerClient as an analyst client, and
 * TrackerVisualizer as a real-time visualizer for that client.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Gardalor;

[Guid("88320b41-2aaa-3481-8338-ab4a0b93df3a")]
public class TrackerPlugin : PluginBase
{
    #region IPlugin Members

    public override Guid Id
    {
        get { return new Guid("946965c2-0349-43e0-9ec1-6e27f1af29e3"); }
    }

    public override string Name
    {
        get { return Localization.Strings.Tracker.Plugins.TrackerPluginName; }
    }

    public override void RegisterComponents(IPluginHost host)
    {
        AppInfoHolder.AppInfo = host.GetAppInfo();
        host.RegisterAnalystClient(typeof(TrackerClient));
        // This guid must match the Guid attribute on TrackerClient, or the visualizer is tied to a
        // different client.
        var visualizedClients = new List<Guid> { new Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0") };
        host.RegisterRTVisualizer(typeof(TrackerVisualizer), visualizedClients);
    }

    #endregion
}
