/*
 * Immutable key for one subscriber of a channel stream at a given size, combining a ChannelSizeKey
 * with the subscriber's Guid; keys are equal only when the channel, size and subscriber id all
 * match.
 */
using System;
using Gardalor;

public struct SubscriberKey : IEquatable<SubscriberKey>
{
    private readonly ChannelSizeKey _channelSize;
    private readonly Guid _subscriberId;

    public ChannelSizeKey ChannelSize
    {
        get { return _channelSize; }
    }

    public Guid SubscriberId
    {
        get { return _subscriberId; }
    }

    public SubscriberKey(ChannelSizeKey channelSize, Guid subscriberId)
    {
        _channelSize = channelSize;
        _subscriberId = subscriberId;
    }

    public bool Equals(SubscriberKey other)
    {
        return ChannelSize.Equals(other.ChannelSize) && SubscriberId.Equals(other.SubscriberId);
    }

    public override string ToString()
    {
        // Produces text such as "SubscriberId: <guid>, ChannelId: <guid> (<stream type>), <size>",
        // with the channel part formatted by ChannelStreamKey.ToString.
        return string.Format("SubscriberId: {0}, ChannelId: {1}", SubscriberId, ChannelSize.Channel) +
               string.Format(", {0}", ChannelSize.Size);
    }
}
