/// <summary>
/// Plugin entry point. Initialize stores the host in PluginHostContext first, then registers the
/// analyst client and the real-time visualizer for the analyst's channel type.
/// </summary>
[System.Runtime.InteropServices.GuidAttribute("88320B41-2AAA-3481-8338-AB4A0B93DF3A")]
internal class TrackingPlugin : Gardalor.IPlugin
{
    public string Vendor
    {
        get { return @"Northwind Vision"; }
    }

    public System.Guid Id
    {
        get { return new System.Guid("88320b41-2aaa-3481-8338-ab4a0b93df3a"); }
    }

    public string Name
    {
        get { return @"Tracking.Client"; }
    }

    public void Initialize(Gardalor.IPluginHost host)
    {
        PluginHostContext.Attach(host);

        host.RegisterAnalystClient(typeof(TrackingAnalystClient));
        // This GUID equals TrackingAnalystClient's Guid attribute, tying the visualizer to that
        // analyst's channels.
        System.Collections.Generic.List<System.Guid> channelTypes = new System.Collections.Generic.List<System.Guid> { new System.Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0") };
        host.RegisterRTVisualizer(typeof(TrackerVisualizer), channelTypes);
    }
}
