/*
 * Decodes a record header from a byte buffer at a start index, reading each field from a fixed
 * byte position and adding the fixed header length to the body size.
 */
using System.Net.NetworkInformation;
using MideDor.DevCon.GarvoLix;

public class RecordHeader {
	public readonly int Marker;
	public readonly int Offset;
	public readonly int BodySize;
	public readonly byte Channel;
	public readonly int RecordSize;
	public readonly byte Kind;
	public static readonly int HeaderLength = 0x46;
	public static readonly int ChannelMask = 0x1ff;
	public static readonly byte[] SyncBytes = new byte[] {
		0xff,
		0x01,
		0x00,
		0x00
	};

	public RecordHeader (byte[] buffer, int start, int length) {

		Marker = (buffer [start] | (buffer [start + 1] << 8) | (buffer [start + 2] << 0x10) | (buffer [start + 3] << 0x18));
		Offset = (buffer [start + 4] | (buffer [start + 5] << 8) | (buffer [start + 6] << 0x10) | (buffer [start + 7] << 0x18));
		// This is a 24-bit big-endian value, unlike the little-endian Marker and Offset; bytes 00
		// 01 00 give 256, so RecordSize becomes 326.
		BodySize = ((buffer [start + 48] << 0x10) | (buffer [start + 49] << 8) | buffer [start + 50]);
		Channel = buffer [start + 44];
		RecordSize = BodySize + HeaderLength;
		Kind = (byte) ((buffer [start + 40]));
	}
}
