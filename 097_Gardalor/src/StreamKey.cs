/*
 * Value key that identifies a stream by source id and stream type, is equal to another key only
 * when both match, and prints as the id followed by the stream type in parentheses.
 */
using System;
using Gardalor;

public struct StreamKey : IEquatable<StreamKey>
{
    private readonly Guid _channelId;
    private readonly StreamTypes _streamType;

    public Guid SourceId => _channelId;
    public StreamTypes StreamType => _streamType;

    public StreamKey(Guid channelId, StreamTypes streamType)
    {
        _channelId = channelId;
        _streamType = streamType;
    }

    public bool Equals(StreamKey other)
    {
        return SourceId.Equals(other.SourceId) && StreamType.Equals(other.StreamType);
    }

    public override string ToString() => $"{_channelId} ({_streamType})";

}
