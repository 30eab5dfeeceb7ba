using System;
using System.Collections.Generic;

namespace Gardalor.Analysis.ActivityMonitoring
{
    /// <summary>
    /// What 099's staff activity report is built for (used by StaffActivityReport.CreateReportState and
    /// ActivityReportBuilder): the interval and the zones checked in the channel tree, with their channels.
    /// </summary>
    public class ActivityReportState
    {
        public readonly DateTime ReportIntervalBegin;
        public readonly DateTime ReportIntervalEnd;
        public readonly List<ActivityZoneDescription> ChannelContentDescriptions;
        public readonly List<Guid> AllChannels;

        public ActivityReportState(DateTime reportIntervalBeginLocal, DateTime reportIntervalEndLocal,
            List<ActivityZoneDescription> channelContentDescriptions)
        {
            ReportIntervalBegin = reportIntervalBeginLocal;
            ReportIntervalEnd = reportIntervalEndLocal;
            ChannelContentDescriptions = channelContentDescriptions;
            AllChannels = new List<Guid>();

            // Each zone's channel once, as the crowd counter's ReportState keeps them, for the per-channel archive search.
            foreach (ActivityZoneDescription zone in channelContentDescriptions)
            {
                if (!AllChannels.Contains(zone.Id))
                    AllChannels.Add(zone.Id);
            }
        }
    }
}
