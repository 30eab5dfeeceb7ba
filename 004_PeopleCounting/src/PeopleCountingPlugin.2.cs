/*
 * Plugin entry point that registers with the host the people-counting analyst, its settings
 * client, a real-time visualizer bound to the analyst's type GUID, and four external event types.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Analysis.TrackerNS;
using Localization;

/// <summary>
/// Загрузчик плагина
/// </summary>
[System.Runtime.InteropServices.Guid("3b4aacde-6843-37ab-9414-f7af8add3891")]
public class PeopleCountingPlugin : BasePlugin
{
    /// <summary>
    /// Same GUID as the class's Guid attribute, so PluginId and the type GUID agree.
    /// </summary>
    public override Guid PluginId => new Guid("3b4aacde-6843-37ab-9414-f7af8add3891");
    public override string PluginName => Strings.Tracker.Plugins.PCCountingPluginName;

    public override void RegisterComponents(IPluginHost host)
    {
        host.RegisterAnalyst(typeof(PeopleCountingAnalyst));
        host.RegisterAnalystClient(typeof(PeopleCountingAnalystClient));

        host.RegisterRTVisualizer(typeof(PeopleCounterVisualizer), new List<Guid> { typeof(PeopleCountingAnalyst).GUID });
        host.RegisterExternalEvent(typeof(PcSelectionResultEvent));
        host.RegisterExternalEvent(typeof(PeopleCountingEvent));
        host.RegisterExternalEvent(typeof(PeopleCountingEventRealTimeEvent));
        host.RegisterExternalEvent(typeof(TrackResolveExEvent));
    }
}
