/*
 * Unpacks a 21-byte audio packet header into separate fields. Multi-byte values are read low byte
 * first, and several fields are bit ranges that cross byte boundaries. Only `data` and `start` are
 * read, so the caller must supply at least 21 bytes from `start`. Fewer bytes raise
 * IndexOutOfRangeException.
 */
using System;

public class AudioPacketHeader2
{
    public readonly byte[] MacAddress;
    public readonly byte Version;
    public readonly byte ProfileId;
    public readonly byte Marker;
    public readonly int PacketCount;
    public readonly byte Gain;
    public readonly byte IsMuted;
    public readonly int Sequence;
    public readonly int BlockSize;
    public readonly byte HasCrc;
    public readonly byte Frequency;
    public readonly byte Ordinal;
    public readonly byte IsPrimary;
    public readonly byte IsSecondary;
    public readonly byte Volume;
    public readonly byte Quality;
    public byte CodecType;
    public byte BitsPerSample;
    public byte Channels;
    public byte AudioRate;
    public readonly byte IsSilent;

    /// <summary>
    /// Covers offsets 0 through 20, which are the bytes the constructor reads.
    /// </summary>
    public static readonly int HeaderSize = 21;

    // Constructors
    public AudioPacketHeader2(byte[] data, int start, int size)
    {
        MacAddress = new byte[6];
        for (int i = 0; i < 6; i++)
        {
            MacAddress[i] = data[start + i];
        }
        Version = (byte)(data[start + 6] & 0x0F);
        // Mask 0x7F drops bit 7, which belongs to Marker, so ProfileId is bits 4-6 (range 0-7).
        ProfileId = (byte)((data[start + 6] & 0x7F) >> 4);
        Marker = (byte)(data[start + 6] >> 7);
        // 16-bit little-endian value: bytes 0x34, 0x12 give 0x1234 = 4660.
        PacketCount = data[start + 8] << 8 | data[start + 7];
        Gain = (byte)(data[start + 9] & 0x7F);
        IsMuted = (byte)(data[start + 9] >> 7);
        Sequence = data[start + 11] << 8 | data[start + 10];
        BlockSize = data[start + 13] << 8 | data[start + 12];
        HasCrc = (byte)(data[start + 14] & 1);
        // Bit 0 of byte 14 is HasCrc, so the low 7 bits come from byte 14 bits 1-7 and the top bit
        // from byte 15 bit 0. For example, byte14 = 0x05 and byte15 = 0x01 give 0x80 | 2 = 130.
        Frequency = (byte)((data[start + 15] & 1) << 7 | data[start + 14] >> 1);
        Ordinal = (byte)((data[start + 16] & 1) << 7 | data[start + 15] >> 1);
        IsPrimary = (byte)((data[start + 16] & 2) >> 1);
        IsSecondary = (byte)((data[start + 16] & 4) >> 2);
        // Low 5 bits come from byte 16 bits 3-7 and the high 3 bits from byte 17 bits 0-2. Byte 17
        // bits 3-7 are left for Quality.
        Volume = (byte)((data[start + 17] & 7) << 5 | data[start + 16] >> 3);
        Quality = (byte)(data[start + 17] >> 3);
        CodecType = data[start + 18];
        BitsPerSample = (byte)(data[start + 19] & 3);
        Channels = (byte)(data[start + 19] >> 2);
        AudioRate = (byte)(data[start + 20] & 0x7F);
        IsSilent = (byte)(data[start + 20] >> 7);
    }
}
