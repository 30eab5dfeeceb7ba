/*
 * Parses the 4-byte header shared by the chunk classes: a 2-bit version, a padding bit, 5-bit
 * flags, a channel byte and a big-endian 16-bit payload length.
 */
using System;

public abstract class OnvifRtpHeader
{
    public byte Version;
    public byte Padding;
    public byte Flags;
    public byte Channel;
    public int PayloadLength;

    public OnvifRtpHeader(byte[] copyFrom, int offset, int length)
    {
        Version = (byte)(copyFrom[offset] >> 6);
        Padding = (byte)((copyFrom[offset] & 0x20) >> 5);
        // Flags ranges from 0 to 31; SyncChunk and VideoChunk use it as an entry count.
        Flags = (byte)(copyFrom[offset] & 0x1F);
        Channel = copyFrom[offset + 1];
        PayloadLength = copyFrom[offset + 2] << 8 | copyFrom[offset + 3];
    }

    public static int HeaderSize = 4;
}
