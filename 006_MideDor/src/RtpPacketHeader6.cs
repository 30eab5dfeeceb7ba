/*
 * Reads byte 0 as a 2-bit Version, one Padding bit and a 5-bit ExtensionBits (0 to 31), byte 1 as
 * PayloadType, and bytes 2 to 3 as a big-endian SequenceNumber.
 */
using System;

public abstract class RtpPacketHeader6
{
    public byte Version;

    public byte Padding;

    public byte ExtensionBits;

    public byte PayloadType;

    public int SequenceNumber;

    public RtpPacketHeader6(byte[] buffer, int offset, int length)
    {
        Version = (byte)(buffer[offset] >> 6);
        Padding = (byte)((buffer[offset] & 32) >> 5);
        ExtensionBits = (byte)(buffer[offset] & 31);
        PayloadType = buffer[offset + 1];
        SequenceNumber = ((int)buffer[offset + 2] << 8 | (int)buffer[offset + 3]);
    }

    public static int FixedHeaderSize = 4;
}
