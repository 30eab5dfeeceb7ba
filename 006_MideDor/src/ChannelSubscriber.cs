/*
 * Pairs a byte-array callback with the one-byte channel tag it serves.
 */
using System;

public class ChannelSubscriber
{
    public Action<byte[]> Callback;
    public byte Tag;

    public ChannelSubscriber(Action<byte[]> callback, byte tag)
    {
        Callback = callback;
        Tag = tag;
    }   
}
