/*
 * Decodes a 20-byte packet header whose little-endian fields are bit ranges spread across byte
 * boundaries. VdgPacketReader compares Signature with SyncMagic to accept a packet. It then uses
 * TotalLength to wait for the whole packet and uses ChannelId to route its payload. The caller
 * must supply at least 20 bytes from `start`.
 */
using System;

public class VdgPacketHeader2
{
    public readonly int Signature;
    public readonly byte[] SignatureData;
    public readonly byte Kind;
    public readonly byte ChannelId;
    public readonly byte Marker;
    public readonly int SequenceNumber;
    public readonly byte Quality;
    public readonly byte IsMirrored;
    public readonly int Timestamp;
    public readonly byte IsSynced;
    public readonly int WindowSize;
    public readonly byte IsDelta;
    public readonly int DataLength;
    public readonly byte Level;
    public readonly byte IsReserved;
    public readonly int Duration;
    public readonly byte IsPadded;
    public readonly int Offset;
    public readonly byte IsTrailing;
    public readonly int TotalLength;

    public static readonly int HeaderSize = 20;
    public static readonly int SyncMagic = 926495283;
    public static readonly byte[] SignatureBytes = new byte[]{0x33, 0x32, 0x39, 0x37};

    // Constructors
    public VdgPacketHeader2(byte[] data, int start, int size)
    {
        // Bytes 0-3 are assembled low byte first. A top byte of 0x80 or more makes the int
        // negative.
        Signature = data[start] | data[start + 1] << 8 | data[start + 2] << 16 | data[start + 3] << 24;
        SignatureData = new byte[SignatureBytes.Length];
        System.Buffer.BlockCopy(data, start, SignatureData, 0, SignatureBytes.Length);
        Kind = data[start + 4];
        ChannelId = data[start + 5];
        Marker = (byte)(data[start + 6] & 1);
        // 10-bit value (0-1023): the low 7 bits come from byte 6 bits 1-7 and the high 3 bits from
        // byte 7 bits 0-2.
        SequenceNumber = (data[start + 7] & 7) << 7 | data[start + 6] >> 1;
        Quality = (byte)((data[start + 7] & 0x38) >> 3);
        IsMirrored = (byte)((data[start + 7] & 0x40) >> 6);
        // 16-bit value (0-65535) built from bit 7 of byte 7, all of byte 8, then the low 7 bits of
        // byte 9.
        Timestamp = (data[start + 9] & 0x7F) << 9 | data[start + 8] << 1 | data[start + 7] >> 7;
        IsSynced = (byte)(data[start + 9] >> 7);
        WindowSize = data[start + 11] << 8 | data[start + 10];
        IsDelta = (byte)(data[start + 12] & 1);
        // 24-bit length: 7 + 8 + 8 + 1 bits, with a maximum of 16777215. For example, byte12 =
        // 0x02 and byte13 = 0x01 give 1 | 1 << 7 = 129.
        DataLength = (data[start + 15] & 1) << 23 | data[start + 14] << 15 | data[start + 13] << 7 | data[start + 12] >> 1;
        Level = (byte)((data[start + 15] & 0x7E) >> 1);
        IsReserved = (byte)(data[start + 15] >> 7);
        Duration = (data[start + 17] & 0x7F) << 8 | data[start + 16];
        IsPadded = (byte)(data[start + 17] >> 7);
        Offset = (data[start + 19] & 0x7F) << 8 | data[start + 18];
        IsTrailing = (byte)(data[start + 19] >> 7);
        // Includes the header, so the reader skips header and payload together.
        TotalLength = DataLength + HeaderSize;
    }
}
