using System;
using Gardalor;

/// <summary>
/// Describes one zone: display name, id and group id, all set once in the constructor.
/// </summary>
public class ZoneInfo : IChannelContentDescription, ISecObjectOrChanelDescription
{
    public string Name { get; private set; }
    public Guid Id { get; private set; }
    public Guid GroupId { get; private set; }

    public ZoneInfo(string name, Guid id, Guid groupId)
    {
        Name = name;
        Id = id;
        GroupId = groupId;
    }
}
