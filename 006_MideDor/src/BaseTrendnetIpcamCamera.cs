/*
 * Reads fixed-layout packet headers from a byte buffer: ParserPackageHeader takes a type and a
 * length, while MediaPacket takes a timestamp and a payload length, then copies that many bytes
 * from after its 12-byte header into a new array.
 */
using System;

public class ParserPackageHeader
{
    public readonly int PacketType;
    public readonly int PacketLength;

    public ParserPackageHeader(byte[] buffer, int startIndex, int size)
    {
        // Type is big-endian over bytes 0-3 and length is little-endian over bytes 8-11; bytes 00
        // 00 01 F5 give type 0x1F5 = 501, the video type. Reading past the buffer throws
        // IndexOutOfRangeException.
        PacketType = buffer[startIndex + 3] | buffer[startIndex + 2] << 8 | buffer[startIndex + 1] << 16 | buffer[startIndex] << 24;
        PacketLength = buffer[startIndex + 8] | buffer[startIndex + 9] << 8 | buffer[startIndex + 10] << 16 | buffer[startIndex + 11] << 24; //(8-11)
    }

    public static readonly int ConfigPacketType = 40;
    public static readonly int VideoPacketType = 501;
}

public class MediaPacket
{
    public readonly int Timestamp;
    public readonly int PayloadLength;
    public readonly byte[] Payload;

    public MediaPacket(byte[] buffer, int startIndex, int size)
    {
        // Timestamp and length are both little-endian, from bytes 4-7 and 8-11; bytes 10 00 00 00
        // at offset 8 give length 16.
        Timestamp = buffer[startIndex + 4] | buffer[startIndex + 5] << 8 | buffer[startIndex + 6] << 16 | buffer[startIndex + 7] << 24;
        PayloadLength = buffer[startIndex + 8] | buffer[startIndex + 9] << 8 | buffer[startIndex + 10] << 16 | buffer[startIndex + 11] << 24;

        // Throws unless PayloadLength bytes starting right after the 12-byte header lie inside buffer.
        // Negative lengths are rejected first.
        int payloadOffset = startIndex + 12;
        if (PayloadLength < 0 || payloadOffset > buffer.Length - PayloadLength)
            throw new ArgumentOutOfRangeException("buffer");

        Payload = new byte[PayloadLength];

        // Payload is copied from just after the header.
        Buffer.BlockCopy(buffer, payloadOffset, Payload, 0, PayloadLength);
    }

    public static readonly byte[] FrameStartCode = new byte[] { 0x00, 0x00, 0x01, 0xF5 };
}
