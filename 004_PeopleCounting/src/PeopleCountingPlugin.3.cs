/*
 * Registers the people counting parts with the plugin host: the analyst, its settings client, a
 * real-time visualizer tied to that analyst, a report and four external event types. PluginId
 * returns the same GUID that the class attribute declares.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI.Analyst.Archive;
using Gardalor.GUI.Analyst.ResultMerged;
using Gardalor.GUI.Analyst.RT;
using Gardalor.GUI.Report;
using Gardalor.SDK.Archiving;
using Gardalor.SDK.GUI;
using Gardalor.SDK.GUI.Archive.Analyst;
using Gardalor.SDK.GUI.RT;
using Gardalor.SDK.GUI.Tracker;
using Alrelin.ZalraRo.GUI.Analyst.ResultMerged;
using Alrelin.ZalraRo.GUI.Report;
using Localization;
using Tracker.Plugins;

/// <summary>
/// Плагин подсчета людей
/// </summary>
[Guid("3b4aacde-6843-37ab-9414-f7af8add3891")]
public class PeopleCountingPlugin : PluginInfoBase {

	public override Guid PluginId() {
		return new Guid("3b4aacde-6843-37ab-9414-f7af8add3891");
	}

	public override string PluginName() {
		return Strings.Tracker.Plugins.PCCountingPluginName;
	}

	public override void RegisterComponents(IPluginHost host)
	{
		host.RegisterAnalyst(typeof(PeopleCountingAnalyst));
		host.RegisterAnalystClient(typeof(PeopleCountingClient));
		// The visualizer is bound to the analyst through the GUID read from the analyst class's
		// Guid attribute, the same value the analyst declares.
		List<Guid> analystIds = new List<Guid> { typeof(PeopleCountingAnalyst).GUID};
		host.RegisterRTVisualizer(typeof(PeopleCounterVisualizer), analystIds);
		host.RegisterReport(typeof(PeopleCountingReport));

		host.RegisterExternalEvent(typeof(PcSelectionResultEvent));
		host.RegisterExternalEvent(typeof(PeopleCountingEvent));
		host.RegisterExternalEvent(typeof(PeopleCountingEventRealTimeEvent));
		host.RegisterExternalEvent(typeof(TrackResolveExEvent));
	}
}
