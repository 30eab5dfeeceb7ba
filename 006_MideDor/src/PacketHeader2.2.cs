/*
 * Parses the 12-byte common header of a stream packet. The packet classes use its HeaderLength to
 * find where their payload starts.
 */
using System;
using System.Net.Sockets;
using Gardalor;

public class PacketHeader2
{

    public static readonly Int32 HeaderSize = 2 + 2 + 2 + 2 + 4;    // = 12
    public static readonly Int32 MaxLength = 434;

    public readonly Int32 StartCode;
    public readonly Byte[] StartCodeData;
    public readonly Byte PayloadType;
    public readonly Byte ChannelId;
    public readonly Byte HeaderLength;
    public readonly Byte Version;
    public readonly Int32 BlockOffset;

    public PacketHeader2(Byte[] b, Int32 c, Int32 e)
    {
        // Fewer than 12 bytes available from c throw instead of reading past the array.
        if (b == null || c < 0 || c > b.Length || b.Length - c < HeaderSize)
            throw new ArgumentOutOfRangeException("c");
        // StartCode is read big-endian, and StartCodeData copies the same first 4 bytes.
        StartCode = b[c + 0] << 24 | b[c + 1] << 16 | b[c + 2] << 8 | b[c + 3];

        StartCodeData = new Byte[StartCodeBytes.Length];
        Buffer.BlockCopy(b, c + 0, StartCodeData, 0, StartCodeBytes.Length);

        PayloadType = b[c + 4];
        ChannelId = b[c + 5];
        HeaderLength = b[c + 6];
        Version = b[c + 7];
        // BlockOffset is little-endian, unlike StartCode: bytes 10 00 00 00 give 16.
        BlockOffset = b[c + 8 + 3] << 24 | b[c + 8 + 2] << 16 | b[c + 8 + 1] << 8 | b[c + 8 + 0];
    }
    public static readonly Byte[] StartCodeBytes = new Byte[] { 0x00, 0x00, 0x01, 0xB2 };

}
