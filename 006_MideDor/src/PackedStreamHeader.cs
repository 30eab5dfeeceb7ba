/*
 * Callback delegates taking bytes, a Guid and a long by reference, plus a packed stream header;
 * RecordBody aliases ExtraInfoBase, so both media-frame delegates match.
 */
using System;
using System.Runtime.InteropServices;
using RecordBody = ExtraInfoBase;

public delegate void BufferCallback(byte[] buff, Guid gd, ref long numb);

public delegate void MediaFrameCallback(byte[] buff, ExtraInfoBase extMedia, Guid gd, ref long numb);

public delegate void ExtendedMediaFrameCallback(byte[] buff, RecordBody extMedia, Guid gd, ref long numb);

public delegate void DataReceivedCallback(byte[] buff, Guid gd, ref long numb);

/// <summary>
/// Pack = 1 gives a 56-byte layout; ULong0 sits at offset 28, which default alignment would pad to
/// 32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PackedStreamHeader
{
	public byte Byte0;

	public byte Byte1;

	public byte Byte2;

	public byte Byte3;

	public int Int0;

	public int Int1;

	public uint UInt0;

	public byte Byte4;

	public byte Byte5;

	public ushort UShort0;

	public int Int2;

	public int Int3;

	public ulong ULong0;

	public ulong ULong1;

	public int Int4;

	public int Int5;

	public int Int6;
}
