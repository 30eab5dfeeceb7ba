/*
 * Immutable value key for one stream of a channel, pairing the channel Guid with a StreamTypes
 * value; two keys are equal only when both the Guid and the stream type match.
 */
using System;
using Gardalor;

public struct ChannelStreamKey : IEquatable<ChannelStreamKey>
{
    private readonly Guid _channelId;
    private readonly StreamTypes _streamType;

    public Guid ChannelId
    {
        get { return _channelId; }
    }

    public StreamTypes StreamType
    {
        get { return _streamType; }
    }

    public ChannelStreamKey(Guid channelId, StreamTypes streamType)
    {
        _channelId = channelId;
        _streamType = streamType;
    }

    public bool Equals(ChannelStreamKey other)
    {
        return ChannelId.Equals(other.ChannelId) && StreamType.Equals(other.StreamType);
    }

    public override string ToString()
    {
        // Renders as the channel Guid followed by the stream type in parentheses.
        return string.Format("{0} ({1})", ChannelId, StreamType);
    }
}
