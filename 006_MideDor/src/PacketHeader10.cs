/*
 * Byte-packed header. The constructor sets every field to a constant except the caller's
 * timestamp, and only Timestamp and Flags can change afterwards.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct PacketHeader10 {
	public readonly uint Magic;
	public readonly int HeaderSize;
	public readonly int BufferSize;
	public uint Timestamp;
	public uint Flags;
	public readonly uint Reserved;
	public readonly uint Length;
	public readonly ushort FormatTag;
	public readonly ushort Channels;
	public readonly ushort SampleRate;
	public readonly ushort BitsPerSample;
	public readonly int Extension;

	public PacketHeader10(uint timestamp) {
		Magic = 4127260672u;
		// With Pack = 1 there is no padding, so the size is the plain sum of the fields: seven
		// 4-byte fields, four 2-byte fields and one more 4-byte field give 40 bytes.
		HeaderSize = Marshal.SizeOf(typeof(PacketHeader10));
		BufferSize = 1024;
		Timestamp = timestamp;
		Flags = 0u;
		Reserved = 0u;
		Length = 65535u;
		FormatTag = 32768;
		Channels = 1;
		SampleRate = 8000;
		BitsPerSample = 16;
		Extension = 0;
	}
}
