using Gardalor;
using System;
using System.Collections.Generic;

[System.Runtime.InteropServices.Guid("0D4F85D2-1859-490C-9644-66BAFCCB814C")]
internal sealed class QueueCounterClientPlugin : IPlugin
{
    public Guid Id
    {
        get { return new Guid("0D4F85D2-1859-490C-9644-66BAFCCB814C"); }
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
        PluginBootstrapper.Initialize(host);

        host.RegisterAnalystClient(typeof(VideoAnalystClient));

        // Bound to the analyst client's GUID from VideoAnalystClient, so the visualiser only
        // attaches where this analyser is configured.
        var channelIds = new List<Guid> { Guid.Parse("35FC4843-AE5F-4954-8C38-B899224ED576") };

        host.RegisterRTVisualizer(typeof(RealTimeVisualiser), channelIds);
    }
}
