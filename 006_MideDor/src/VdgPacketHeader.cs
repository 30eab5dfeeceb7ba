/*
 * Unpacks a fixed 20-byte packet header from a byte array into little-endian fields, many of them
 * bit-packed across byte boundaries. Offsets 0 to 19 from offset are read without a bounds check,
 * so the caller must supply at least HeaderSize bytes there. endOffset is the payload length plus
 * the header size.
 */
using System;

public class VdgPacketHeader
{
	public readonly byte[] signature;
	public readonly byte streamId;
	public readonly byte channel;
	public readonly byte isReference;
	public readonly byte frameType;
	public readonly byte isEncrypted;
	public readonly byte reserved;
	public readonly int timestamp;
	public readonly byte isLast;
	public readonly int sequenceNumber;
	public readonly int dataLength;
	public readonly int frameNumber;
	public readonly byte isSync;
	public readonly byte codec;
	public readonly int payloadLength;
	public readonly int endOffset;
	public readonly int width;
	public readonly byte isInterlaced;
	public readonly int height;
	public readonly byte isCompressed;
	public VdgPacketHeader(byte[] buffer, int offset, int length)
	{
		// The first four bytes are read twice: here as a little-endian int, and below as the
		// copied signature.
		frameNumber = buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
		signature = new byte[SignatureMarker.Length];
		Buffer.BlockCopy(buffer, offset, signature, 0, SignatureMarker.Length);
		streamId = buffer[offset + 4];
		channel = buffer[offset + 5];
		reserved = (byte)(buffer[offset + 6] & 1);
		// Ten bits, built from bits 1-7 of byte 6 placed under bits 0-2 of byte 7. For example,
		// byte 6 = 0x05 and byte 7 = 0x01 give reserved 1 and dataLength 128 | 2 = 130.
		dataLength = (buffer[offset + 7] & 7) << 7 | buffer[offset + 6] >> 1;
		frameType = (byte)((buffer[offset + 7] & 56) >> 3);
		isReference = (byte)((buffer[offset + 7] & 64) >> 6);
		timestamp = (buffer[offset + 9] & 127) << 9 | buffer[offset + 8] << 1 | buffer[offset + 7] >> 7;
		isLast = (byte)(buffer[offset + 9] >> 7); 
		sequenceNumber = (buffer[offset + 11] << 8 | buffer[offset + 10]);
		
		isSync = (byte)(buffer[offset + 12] & 1);
		// Twenty-four bits spread over bytes 12 to 15, above the sync bit. For example, byte 12 =
		// 0x02 and byte 13 = 0x08 with bytes 14 and 15 zero give 1 | 1024 = 1025, so endOffset is
		// 1045.
		payloadLength = (buffer[offset + 15] & 1) << 23 | buffer[offset + 14] << 15 | buffer[offset + 13] <<7 | buffer[offset + 12] >> 1;
		codec = (byte)((buffer[offset + 15] & 126) >> 1);
		isEncrypted = (byte)(buffer[offset + 15] >> 7);
		width = (buffer[offset + 17] & 127) << 8 | buffer[offset + 16];
		isInterlaced = (byte)(buffer[offset + 17] >> 7);
		height = (buffer[offset + 19] & 127) << 8 | buffer[offset + 18];
		isCompressed = (byte)(buffer[offset + 19] >> 7);

		endOffset = payloadLength + HeaderSize;
	}

	public static readonly int HeaderSize = 20;
	public static readonly int Magic = 926495283;
	public static readonly byte[] SignatureMarker = new byte[] { 0x33, 0x32, 0x39, 0x37 };
}
