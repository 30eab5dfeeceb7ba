/*
 * Registers the people counting visualizer type with the host for the analyst provider id, under a
 * fixed plugin Guid.
 */
using System;
using System.Collections.Generic;
using Gardalor;

class PeopleCountingVisualizerPlugin : IPlugin
{
    public Guid Id => new Guid("76AF7116-3A3F-4DF8-B614-1BF3326DF3D5");
    public string Name => "People Counting";
    public string Description => string.Empty;

    public void Initialize(IPluginHost host)
    {
        var guids = new List<Guid>
        {
            PluginIds.AnalystProviderId
        };

        host.RegisterRTVisualizer(typeof(PeopleCountingPluginVisualizer), guids);
    }
}
