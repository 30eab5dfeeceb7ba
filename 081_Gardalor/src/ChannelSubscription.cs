using System;
using Gardalor;

/// <summary>
/// One stream of one channel that clients subscribe to (the multicast server's key): two subscriptions with
/// the same channel id and stream type are equal.
/// </summary>
public sealed class ChannelSubscription : IEquatable<ChannelSubscription>
{
    public ChannelSubscription(Guid channelId, StreamTypes streamType)
    {
        ChannelId = channelId;
        StreamType = streamType;
    }

    public Guid ChannelId { get; }

    public StreamTypes StreamType { get; }

    public bool Equals(ChannelSubscription other)
    {
        return !ReferenceEquals(other, null) && ChannelId == other.ChannelId && StreamType == other.StreamType;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ChannelSubscription);
    }

    public override int GetHashCode()
    {
        return ChannelId.GetHashCode() ^ StreamType.GetHashCode();
    }
}
