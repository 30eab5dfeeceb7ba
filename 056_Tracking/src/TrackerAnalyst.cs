/*
 * Concrete tracker analyst that chooses the strict tracker type. It reports one zone per alert in
 * the channel settings, named after the alert and keyed by its processor GUID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

[PluginGUILocalizedName("Tracker.Plugins.TrackerInternalPluginName")]
[PluginHasSettings]
[Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
public class TrackerAnalyst : TrackerAnalystBase
{
	protected override TrackerType GetTrackerType()
	{
		return TrackerType.Strict;
	}

	public override List<VideoAnalystZone> GetZones(object settings)
	{
		List<VideoAnalystZone> list = new List<VideoAnalystZone>();
		// Settings that are not ChannelSettings, or that have no alerts, yield an empty list
		// rather than null.
		if (!(settings is ChannelSettings { Alerts: var alerts }) || alerts == null)
		{
			return list;
		}
		list.AddRange(alerts.Select((AlertSettings alertSettings) => new VideoAnalystZone(alertSettings.ProcessorGuid, alertSettings.Name)));
		return list;
	}
}
