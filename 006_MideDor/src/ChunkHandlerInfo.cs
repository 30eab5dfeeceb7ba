/*
 * Holds a callback that takes a byte array and a byte, paired with a channel byte.
 */
using System;

public class ChunkHandlerInfo
{
    public Action<byte[], byte> OnChunk;
    public byte ChannelId;
    public ChunkHandlerInfo(Action<byte[], byte> callback, byte num)
    {
        OnChunk = callback;
        ChannelId = num;
    }
}
