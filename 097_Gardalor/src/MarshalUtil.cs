using System;
using System.Runtime.InteropServices;

/// <summary>
/// Reads and writes the bytes and 32-bit numbers of a shared-memory block through a pointer into it.
/// </summary>
internal static class MarshalUtil
{
	public static byte ReadByte(IntPtr source)
	{
		return Marshal.ReadByte(source);
	}

	public static int ReadInt32(IntPtr source)
	{
		return Marshal.ReadInt32(source);
	}

	public static void ReadBytes(IntPtr source, byte[] destination, int offset, int length)
	{
		Marshal.Copy(source, destination, offset, length);
	}

	public static void WriteBytes(byte[] bytes, IntPtr destination)
	{
		Marshal.Copy(bytes, 0, destination, bytes.Length);
	}

	public static void WriteInt32(int value, IntPtr destination)
	{
		Marshal.WriteInt32(destination, value);
	}

	/// <summary>
	/// Writes size, then size bytes of source from offset on: the block layout a reader takes its frame from.
	/// </summary>
	public static void WriteBytesWithSizeHeader(byte[] source, int offset, IntPtr destination, int size)
	{
		Marshal.WriteInt32(destination, size);
		Marshal.Copy(source, offset, destination + 4, size);
	}
}
