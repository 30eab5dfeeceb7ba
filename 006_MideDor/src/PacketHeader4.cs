/*
 * Decodes a 21-byte packet header whose fields are packed bitwise, several of them straddling byte
 * boundaries. The constructor reads directly from offset, so data must hold at least 21 bytes from
 * there or indexing throws IndexOutOfRangeException.
 */
using System;

public class PacketHeader4
{
    public readonly byte[] Signature;
    public readonly byte PayloadType;
    public readonly byte FrameFlags;
    public readonly byte Marker;
    public readonly int Sequence;
    public readonly byte Quality;
    public readonly byte IsLastPacket;
    public readonly int Width;
    public readonly int Height;
    public readonly byte IsInterlaced;
    public readonly byte Level;
    public readonly byte Mode;
    public readonly byte HasAudio;
    public readonly byte HasMotion;
    public readonly byte Timebase;
    public readonly byte Extra;
    public byte Checksum;
    public byte Priority;
    public byte Layer;
    public byte Gain;
    public readonly byte IsCompressed;

    public static readonly int HeaderLength = 21;

    public PacketHeader4(byte[] data, int offset, int length)
    {
        Signature = new byte[6];
        Array.Copy(data, offset, Signature, 0, Signature.Length);

        // Byte 6 splits into the low nibble, bits 4 to 6 and bit 7: 0xA5 gives PayloadType 5,
        // FrameFlags 2 and Marker 1.
        byte flags = data[offset + 6];
        PayloadType = (byte)(flags & 0x0F);
        FrameFlags = (byte)((flags & 0x7F) >> 4);
        Marker = (byte)(flags >> 7);

        Sequence = ReadUInt16(data, offset + 7);

        Quality = (byte)(data[offset + 9] & 0x7F);
        IsLastPacket = (byte)(data[offset + 9] >> 7);

        Width = ReadUInt16(data, offset + 10);
        Height = ReadUInt16(data, offset + 12);

        IsInterlaced = (byte)(data[offset + 14] & 0x01);
        // Level takes byte 14's upper seven bits as its low bits and byte 15's bit 0 as its top
        // bit; Mode and Timebase chain the following bytes in the same way.
        Level = (byte)(((data[offset + 15] & 0x01) << 7) | (data[offset + 14] >> 1));
        Mode = (byte)(((data[offset + 16] & 0x01) << 7) | (data[offset + 15] >> 1));
        HasAudio = (byte)((data[offset + 16] & 0x02) >> 1);
        HasMotion = (byte)((data[offset + 16] & 0x04) >> 2);
        Timebase = (byte)(((data[offset + 17] & 0x07) << 5) | (data[offset + 16] >> 3));
        Extra = (byte)(data[offset + 17] >> 3);

        Checksum = data[offset + 18];
        Priority = (byte)(data[offset + 19] & 0x03);
        Layer = (byte)(data[offset + 19] >> 2);
        Gain = (byte)(data[offset + 20] & 0x7F);
        IsCompressed = (byte)(data[offset + 20] >> 7);
    }

    /// <summary>
    /// Little-endian: bytes 0x34, 0x12 give 0x1234 (4660).
    /// </summary>
    private static int ReadUInt16(byte[] data, int index)
    {
        return (data[index + 1] << 8) | data[index];
    }
}
