/*
 * Parses the four-byte common header of an RTCP packet, including its big-endian 16-bit length.
 */
using System;

public abstract class RtcpPacket4
{
	public byte Version;
	public byte Padding;
	public byte ReportCount;
	public byte PacketType;
	public int Length;

	public RtcpPacket4(byte[] data, int offset, int length)
	{
		// A first byte of 0x81 gives Version 2, Padding 0 and ReportCount 1.
		Version = (byte)(data[offset] >> 6);
		Padding = (byte)((data[offset] & 32) >> 5);
		ReportCount = (byte)(data[offset] & 31);
		PacketType = data[offset + 1];
		Length = ((int)data[offset + 2] << 8) | (int)data[offset + 3];
	}

	public static int HeaderSize = 4;
}
