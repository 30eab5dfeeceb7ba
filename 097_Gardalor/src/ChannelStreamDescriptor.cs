/*
 * Session record for one channel stream, adding stream type, channel id and subscriber id to the
 * id and parent id kept by the base.
 */
using System;
using Gardalor.IpDevices;

/// <summary>
/// Описание потока канала.
/// </summary>
internal class ChannelStreamDescriptor : SessionBase
{
    public ChannelStreamDescriptor(Guid id, Guid parentId, ChannelStreamTypes streamType, Guid channelId, Guid groupId)
        : base(id, parentId)
    {
        ChannelId = channelId;
        // The groupId argument is kept as SubscriberId.
        SubscriberId = groupId;
        StreamType = streamType;
    }


    public ChannelStreamTypes StreamType { get; }


    public Guid ChannelId { get; }


    public Guid SubscriberId { get; }
}
