/*
 * Describes one monitoring zone for the channel tree: its display name, the owning channel's id
 * (exposed as Id) and the zone's own id.
 */
using Gardalor;
using System;

public class ActivityZoneDescription : IChannelContentDescription, ISecObjectOrChanelDescription
{
    public string Name { get; private set; }
    public Guid Id { get; private set; }
    public Guid ZoneId { get; private set; }

    public ActivityZoneDescription(string name, Guid channelId, Guid zoneId)
    {
        Name = name;
        Id = channelId;
        ZoneId = zoneId;
    }
}
