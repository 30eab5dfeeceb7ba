/*
 * Holds one report request: its start and end, its selected zones, and the distinct channel ids of
 * those zones, in the order they first appear.
 */
using System;
using System.Collections.Generic;

public class ReportState
{
	public readonly DateTime StartTime;
	public readonly DateTime EndTime;
	public readonly List<ChannelContentDescriptor> Zones;
	public readonly List<Guid> ChannelIds;

	public ReportState(DateTime startDateTimeLocal, DateTime endDateTimeLocal,
		List<ChannelContentDescriptor> channelZoneNumDescritions)
	{
		StartTime = startDateTimeLocal;
		EndTime = endDateTimeLocal;
		Zones = channelZoneNumDescritions;
		ChannelIds = new List<Guid>();

		foreach (ChannelContentDescriptor channelZNum in Zones)
		{
			// Each channel is added once. For example, zones (A,0), (A,1) and (B,0) give [A, B].
			if (!ChannelIds.Contains(channelZNum.Id))
				ChannelIds.Add(channelZNum.Id);
		}
	}
}
