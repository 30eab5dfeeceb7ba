/*
 * Decodes a fixed 20-byte packet header into fields, reading multi-byte values low byte first.
 * Many fields are bit ranges that cross byte boundaries.
 */
using System;

public class PacketHeader9
{
    public readonly int SyncWord;

    public readonly byte[] Signature;

    public readonly byte Version;
    public readonly byte ChannelId;
    public readonly byte Flag;
    public readonly int Sequence;
    public readonly byte Reserved;
    public readonly byte Mode;
    public readonly int Timestamp;
    public readonly byte KeyFlag;
    public readonly int Length;
    public readonly byte Extension;
    public readonly int PayloadLength;
    public readonly byte Priority;
    public readonly byte Marker;
    public readonly int Offset;
    public readonly byte Enabled;
    public readonly int Size;
    public readonly byte Final;
    public readonly int EndOffset;

    public static readonly int HeaderSize = 20;
    public static readonly int Magic = 926495283;

    public static readonly byte[] SyncPattern = new byte[4] { 51, 50, 57, 55  };

    /// <summary>
    /// The count argument is not checked, so callers must supply at least HeaderSize bytes from
    /// offset or indexing throws.
    /// </summary>
    public PacketHeader9(byte[] buffer, int offset, int count)
    {
        SyncWord = buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24; 
        // Holds a copy of the first four bytes, which ParseHeader passes on to the frame reader.
        Signature = new byte[SyncPattern.Length];
        Buffer.BlockCopy(buffer, offset, Signature, 0, SyncPattern.Length); 
        Version = buffer[offset + 4];
        ChannelId = buffer[offset + 5];

        Flag = (byte) (buffer[offset + 6] & 1);
        // A 10-bit value: its low 7 bits come from bits 1–7 of byte 6 and its high 3 bits from
        // bits 0–2 of byte 7. Example: byte 6 = 0x05 and byte 7 = 0x02 give (2 << 7) | (5 >> 1) =
        // 258.
        Sequence = ((buffer[offset + 7] & 7) << 7 | buffer[offset + 6] >> 1 ); 

        Reserved = (byte) ((buffer[offset + 7] & 56) >> 3); 
        Mode = (byte) ((buffer[offset + 7] & 64) >> 6);
        // A 16-bit value built from bit 7 of byte 7, all of byte 8, and the low 7 bits of byte 9.
        Timestamp = ((buffer[offset + 9] & 127) << 9 | buffer[offset + 8] << 1 | buffer[offset + 7] >> 7);  
        KeyFlag = (byte) (buffer[offset + 9] >> 7); 
        Length = buffer[offset + 11] << 8 | buffer[offset + 10];
        Extension = (byte) (buffer[offset + 12] & 1);
        // A 24-bit value running from bit 1 of byte 12 to bit 0 of byte 15. Example: bytes 12–15
        // of 00 02 00 00 give 2 << 7 = 256.
        PayloadLength = (buffer[offset + 15] & 1) << 23 | buffer[offset + 14] << 15 | buffer[offset + 13] << 7 | buffer[offset + 12] >> 1;
        Priority = (byte) ((buffer[offset + 15] & 126) >> 1);
        Marker = (byte) (buffer[offset + 15] >> 7);
        Offset = (buffer[offset + 17] & 127) << 8 | buffer[offset + 16];
        Enabled = (byte) (buffer[offset + 17] >> 7);
        Size = (buffer[offset + 19] & 127) << 8 | buffer[offset + 18];
        Final = (byte) (buffer[offset + 19] >> 7);
        // Gives the packet's total length counted from the header start; for example, a payload of
        // 256 gives 276.
        EndOffset = PayloadLength + HeaderSize;
    }
}
