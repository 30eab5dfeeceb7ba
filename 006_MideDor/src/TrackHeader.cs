/*
 * Decodes a six-byte track header made of two little-endian 16-bit values. Each is followed by a
 * byte whose low 7 bits and top bit are separate fields.
 */
using System;

public class TrackHeader
{
    public readonly int Id;
    public readonly byte Tier;
    public readonly byte IsEncoded;
    public readonly int SessionId;
    public readonly byte Index;
    public readonly byte IsActive;

    // Constructors
    public TrackHeader(byte[] data, int start, int size)
    {
        // Low byte first: bytes 0x02, 0x01 give 0x0102 = 258.
        Id = data[start + 1] << 8 | data[start];
        Tier = (byte)(data[start + 2] & 0x7F);
        IsEncoded = (byte)(data[start + 2] >> 7);
        SessionId = data[start + 4] << 8 | data[start + 3];
        Index = (byte)(data[start + 5] & 0x7F);
        IsActive = (byte)(data[start + 5] >> 7);
    }
}
