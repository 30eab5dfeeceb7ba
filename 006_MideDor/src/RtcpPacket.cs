/*
 * Decodes the four-byte RTCP common header for the packet subclasses: two version bits, one
 * padding bit, a five-bit item count, the type byte and a big-endian 16-bit length.
 */
using System;

public abstract class RtcpPacket {
	public byte Version;

	public byte Padding;

	public byte ItemCount;

	public byte PayloadType;

	public int Length;

	public RtcpPacket(byte[] buffer, int offset, int length) {
		Version = (byte)(buffer[offset] >> 6);
		Padding = (byte)((buffer[offset] & 32) >> 5);
		ItemCount = (byte)(buffer[offset] & 31);
		PayloadType = buffer[offset + 1];
		Length = buffer[offset + 2] << 8 | buffer[offset + 3];
	}
}
