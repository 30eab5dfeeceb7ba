/*
 * Analyst plugin registered by ServerPlugin; its only override selects the AlertsAndTracks tracker
 * type for TrackerPluginBase.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

[Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
[PluginGUILocalizedName("Tracker.Plugins.TrackerInternalPluginName")]
[PluginHasSettings]
public class TrackerAnalystPlugin : TrackerPluginBase
{
	protected override TrackerType GetTrackerType() { return TrackerType.AlertsAndTracks; }
}
