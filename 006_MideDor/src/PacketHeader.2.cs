/*
 * Reads fixed-offset fields of a header starting at index in buffer into read-only fields, mixing
 * machine-endian 32-bit reads with one big-endian 24-bit length.
 */
using System;

public class PacketHeader
{
	public readonly Int32 Signature;
	public readonly Int32 SecondaryWord;
	public readonly Int32 ExtendedLength;
	public readonly byte FlagsByte;
	public readonly Int32 ExtendedLengthOffset;
	public readonly byte TypeCode;

	public static readonly Int32 ExtendedLengthBias = 70;

	public static readonly Int32 LowNineBitMask = 511;
	public static readonly byte[] SignatureBytes = new byte[] { 0xFF, 0x01, 0x00, 0x00 };

	public PacketHeader(byte[] buffer, int index, int size)
	{
		Signature = BitConverter.ToInt32(buffer, index + 0x00);
		SecondaryWord = BitConverter.ToInt32(buffer, index + 0x04);
		// Bytes 0x30 to 0x32 form a big-endian 24-bit value: 0x00, 0x01, 0x02 give 258, so
		// ExtendedLengthOffset becomes 328.
		ExtendedLength = (buffer[index + 0x30] << 16) | (buffer[index + 0x31] << 8) | buffer[index + 0x32];
		FlagsByte = buffer[index + 0x2C];
		ExtendedLengthOffset = ExtendedLength + ExtendedLengthBias;
		TypeCode = buffer[index + 0x28];
	}
}
