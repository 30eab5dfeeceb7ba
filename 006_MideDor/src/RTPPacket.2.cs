/*
 * Holds one packet's type bytes, buffer size, payload and the callbacks that receive video data or
 * metadata. The constructor only stores its arguments.
 */
using System;
using System.Collections.Concurrent;

public class RTPPacket
{
    /// <summary>
    /// The constructor does not set this, so it is 0 until assigned.
    /// </summary>
    public ushort ChannelId;
    public byte StreamType;
    public byte PayloadType;
    public int BufferSize;
    public byte[] Payload;
    public bool IsNarrow;
    public Action<byte[], bool> OnVideoData;
    public Action<byte[]> OnMetadata;
    /// <summary>
    /// Starts true for each new packet.
    /// </summary>
    public bool IsActive = true;

    public RTPPacket(byte payloadType, byte streamType, int bufferSize, byte[] payload, bool isNarrow,
        Action<byte[], bool> onVideoData, Action<byte[]> onMetadata)
    {
        PayloadType = payloadType;
        StreamType = streamType;
        BufferSize = bufferSize;
        Payload = payload;
        IsNarrow = isNarrow;
        OnVideoData = onVideoData;
        OnMetadata = onMetadata;
    }
}
