/*
 * Decodes a 24-byte big-endian sample record; bytes 8 and 9 are skipped, and SampleSize takes only
 * 3 bytes, so it ranges from 0 to 16777215.
 */
using System;

public class SampleRecord
{
    public int Timestamp;

    public byte Flags;

    public int SampleSize;

    public int SequenceNumber;

    public int Ssrc;

    public int DurationTicks;

    public int Checksum;

    public SampleRecord(byte[] buffer, int offset)
    {
        // Four-byte fields fill all 32 bits, so a first byte of 0x80 or more makes the int
        // negative, e.g. 80 00 00 00 gives int.MinValue.
        Timestamp = ((int)buffer[offset] << 24 | (int)buffer[offset + 1] << 16 | (int)buffer[offset + 2] << 8 | (int)buffer[offset + 3]);
        Flags = buffer[offset + 4];
        SampleSize = ((int)buffer[offset + 5] << 16 | (int)buffer[offset + 6] << 8 | (int)buffer[offset + 7]);
        SequenceNumber = ((int)buffer[offset + 10] << 8 | (int)buffer[offset + 11]);
        Ssrc = ((int)buffer[offset + 12] << 24 | (int)buffer[offset + 13] << 16 | (int)buffer[offset + 14] << 8 | (int)buffer[offset + 15]);
        DurationTicks = ((int)buffer[offset + 16] << 24 | (int)buffer[offset + 17] << 16 | (int)buffer[offset + 18] << 8 | (int)buffer[offset + 19]);
        Checksum = ((int)buffer[offset + 20] << 24 | (int)buffer[offset + 21] << 16 | (int)buffer[offset + 22] << 8 | (int)buffer[offset + 23]);
    }
}
