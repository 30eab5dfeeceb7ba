/*
 * Describes one activity zone by name, id and group id, set only in the constructor; the id is
 * what TimelineRequest deduplicates.
 */
using System;
using Gardalor;

public class ActivityZoneInfo : IChannelContentDescription, ISecObjectOrChanelDescription
{
    public string Name { get; private set; }
    public Guid Id { get; private set; }
    public Guid GroupId { get; private set; }

    public ActivityZoneInfo(string name, Guid id, Guid groupId)
    {
        Name = name;
        Id = id;
        GroupId = groupId;
    }
}
