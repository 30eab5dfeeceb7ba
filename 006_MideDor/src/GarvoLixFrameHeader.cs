/*
 * Reads frame header fields at fixed offsets from index i; the first two words use the machine's
 * byte order, and PayloadEnd adds the 70-byte header size to the length.
 */
using System;

public class GarvoLixFrameHeader {
    public readonly int Word0;
    public readonly int Word1;
    public readonly int Length24;
    public readonly byte Flags;
    public readonly int PayloadEnd;
    public readonly byte Kind;

    public GarvoLixFrameHeader(byte[] data, int i, int count) {
        Word0 = BitConverter.ToInt32(data, i + 0);
        Word1 = BitConverter.ToInt32(data, i + 4);
        // Three bytes read big-endian, so 0x00, 0x01, 0x02 gives 258.
        Length24 = data[i + 48] << 16 | data[i + 49] << 8 | data[i + 50];
        Flags = data[i + 44];
        PayloadEnd = Length24 + HeaderSize;
        Kind = data[i + 40];
    }

    public static readonly int HeaderSize = 70;
    public static readonly int IndexMask = 511;
    public static readonly byte[] SyncPrefix = new byte[] { 0xFF, 1, 0, 0 };
}
