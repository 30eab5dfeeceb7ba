/*
 * Parses one chunk from a buffer: a 5-byte header with a big-endian total length, a 16-bit count
 * and a channel/type byte, followed by a payload copied into its own array.
 */
using System;

public class InterleavedChunk
{
    public static readonly int HEADER_SIZE = 5;

    public readonly int TotalLength;
    public readonly int CsrcCount;
    public readonly byte ChannelId;
    public readonly byte PacketType;
    public readonly byte[] Payload;

    public InterleavedChunk(byte[] buf, int start, int len)
    {
        if (buf == null)
            throw new ArgumentNullException("buf");
        if (start < 0 || len < HEADER_SIZE || len > buf.Length - start)
            throw new ArgumentException("Chunk does not fit into the buffer");

        // The length counts the header too, so bytes 0x00 0x0A give 10 and a 5-byte payload.
        TotalLength = ((buf[start] << 8) & 0xff00) | ((buf[start + 1]) & 0xff);
        if (TotalLength < HEADER_SIZE || TotalLength > len)
            throw new ArgumentException("Invalid chunk length");
        CsrcCount = ((buf[start + 2] << 8) & 0xff00) | ((buf[start + 3]) & 0xff);
        // The high nibble is the channel and the low nibble the type: 0x21 gives channel 2, type
        // 1.
        ChannelId = (byte)((buf[start + 4] >> 4) & 0x0f);
        PacketType = (byte)((buf[start + 4]) & 0x0f);

        Payload = new byte[TotalLength - 5];
        Buffer.BlockCopy(buf, start + 5, Payload, 0, Payload.Length);
    }
}
