/*
 * Carries a query window and a zone list, and derives ZoneIds as the zones' Ids with duplicates
 * removed, in first-seen order, so Build queries each id once.
 */
using System;
using System.Collections.Generic;

public class TimelineRequest
{
    public readonly DateTime From;
    
    public readonly DateTime To;
    
    public readonly List<ActivityZoneInfo> Zones;
    public readonly List<Guid> ZoneIds;
    public TimelineRequest(DateTime from, DateTime to, List<ActivityZoneInfo> zones)
    {
        Zones = zones;
        From = from;
        To = to;
        ZoneIds = new List<Guid>();
        foreach (var pItem in zones)
        {
            if (!ZoneIds.Contains(pItem.Id))
                ZoneIds.Add(pItem.Id);
        }
    }
}
