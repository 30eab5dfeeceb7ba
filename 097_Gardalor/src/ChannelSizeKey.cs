/*
 * Immutable key that adds an Int32Size to a ChannelStreamKey, so one channel stream at two sizes
 * gives two distinct keys; equality needs both the channel key and the size to match.
 */
using System;
using Gardalor;

public struct ChannelSizeKey : IEquatable<ChannelSizeKey>
{
    private readonly ChannelStreamKey _channel;
    private readonly Int32Size _size;

    public ChannelStreamKey Channel
    {
        get { return _channel; }
    }

    public Int32Size Size
    {
        get { return _size; }
    }

    public ChannelSizeKey(ChannelStreamKey channel, Int32Size size)
    {
        _channel = channel;
        _size = size;
    }

    public bool Equals(ChannelSizeKey other)
    {
        return Channel.Equals(other.Channel) && Size.Equals(other.Size);
    }
}
