/*
 * Unchangeable description of one detection zone: its display name, the id of its channel and its
 * index in that channel's zone list.
 */
using System;

public class DetectionZoneDescription : Gardalor.IChannelContentDescription, Gardalor.ISecObjectOrChanelDescription
{
    public int ZoneNumber { get; private set; }

    public string Name { get; private set; }

    public Guid Id { get; private set; }

    public DetectionZoneDescription(string name, Guid id, int zoneNumber)
    {
        Name = name;
        Id = id;
        ZoneNumber = zoneNumber;
    }
}
