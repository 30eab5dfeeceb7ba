/*
 * Identifies one detection zone of a channel by the channel's Guid and the zone's position, and
 * carries the zone's display name.
 */
using System;
using Gardalor;

public class DetectionZoneDescription : IChannelContentDescription
{
    public int ZoneIndex { get; private set; }

    public string Name { get; private set; }

    public Guid Id { get; private set; }

    public DetectionZoneDescription(string name, Guid id, int zoneNum)
    {
        this.Name = name;
        this.Id = id;
        this.ZoneIndex = zoneNum;
    }
}
