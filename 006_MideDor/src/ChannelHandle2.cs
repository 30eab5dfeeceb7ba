/*
 * Pairs a byte channel number with a callback that takes byte arrays.
 */
using System;

public class ChannelHandle2
{
    public byte Channel;
    public Action<byte[]> Handler;

    public ChannelHandle2(Action<byte[]> action, byte codec)
    {
        Handler = action;
        Channel = codec;
    }
}
