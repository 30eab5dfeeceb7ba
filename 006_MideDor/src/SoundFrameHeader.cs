/*
 * Parses a 4-byte sound header: a channel byte, a flags byte, then a 16-bit payload length at
 * offset 2 read by the given reader.
 */
using Basic.Compatiblity.Stream;
using System;

public class SoundFrameHeader
{
    public const int HeaderSize = 4;
    public byte Channel;
    public byte Flags;
    public int PayloadLength;

    public SoundFrameHeader(byte[] b, IHeaderReader c)
    {
        var d = b;
        var e = 0;
        Channel = d[e++];
        Flags = d[e++];
        PayloadLength = ((IHeaderReaderImpl)c).ReadInt16(d, e);
    }
}
