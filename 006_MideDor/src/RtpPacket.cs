/*
 * Parses an RTP packet from a region of a caller's buffer. Each header part is checked against the
 * packet length before it is read, and any mismatch throws. The 12-byte fixed header grows by four
 * bytes per CSRC and, when the extension bit is set, by the extension header and its data. The
 * payload is what remains after trailing padding is removed.
 */
using System;

public class RtpPacket {
	public readonly byte Version = 2;

	public readonly bool HasPadding;

	public readonly bool HasExtension;

	public readonly byte CsrcCount;

	public readonly bool Marker;

	public readonly byte PayloadType = 96;

	public readonly ushort SequenceNumber;

	public readonly uint Timestamp;

	public readonly uint SynchronizationSource;

	public readonly byte PaddingLength;

	public readonly byte[] Buffer;

	public readonly int HeaderLength = 12;

	public readonly int PayloadOffset;

	public readonly int PayloadLength;

	public readonly int ExtensionProfile;

	public readonly int ExtensionLength;

	public readonly byte[] ExtensionData;

	public bool IsDisposed;

	public RtpPacket(byte[] buffer, int offset, int length) {
		Buffer = buffer;
		// The region must lie within the buffer and hold at least the fixed 12-byte header. The
		// buffer is kept by reference, not copied.
		if (Buffer == null || length < 12 || offset < 0 || offset > Buffer.Length - length) {
			throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		Version = (byte)(Buffer[offset] >> 6);
		if ((Buffer[offset] & 32) == 32) {
			HasPadding = true;
		}
		if (HasPadding) {
			// When padding is set, the packet's last byte gives how many bytes to drop from the
			// end.
			PaddingLength = Buffer[offset + length - 1];
		}
		if ((Buffer[offset] & 16) == 16) {
			HasExtension = true;
		}
		CsrcCount = (byte)(Buffer[offset] & 15);
		HeaderLength = 12 + 4 * CsrcCount;
		if (HeaderLength > length) {
			throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		if (HasExtension) {
			if (HeaderLength + 4 > length) {
				throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			ExtensionProfile = Buffer[offset + HeaderLength] << 8 | Buffer[offset + HeaderLength + 1];
			// The length field counts 32-bit words, so a field value of 3 gives 12 bytes, which
			// are copied into ExtensionData. With two CSRCs, HeaderLength then grows from 20 to 20
			// + 4 + 12 = 36.
			ExtensionLength = 4 * (Buffer[offset + HeaderLength + 2] << 8 | Buffer[offset + HeaderLength + 3]);
			if (ExtensionLength > length - HeaderLength - 4) {
				throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			ExtensionData = new byte[ExtensionLength];
			System.Buffer.BlockCopy(Buffer, offset + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
			HeaderLength += 4 + ExtensionLength;
		}
		if (Buffer[offset + 1] >> 7 == 1) {
			Marker = true;
		}
		PayloadType = (byte)(Buffer[offset + 1] & 127);
		SequenceNumber = (ushort)(Buffer[offset + 2] << 8 | Buffer[offset + 3]);
		Timestamp = (uint)Buffer[offset + 4] << 24 | (uint)Buffer[offset + 5] << 16 | (uint)Buffer[offset + 6] << 8 | Buffer[offset + 7];
		SynchronizationSource = (uint)Buffer[offset + 8] << 24 | (uint)Buffer[offset + 9] << 16 | (uint)Buffer[offset + 10] << 8 | Buffer[offset + 11];
		if (PaddingLength > length - HeaderLength) {
			throw new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		PayloadOffset = offset + HeaderLength;
		// PayloadOffset is absolute within Buffer, not relative to offset. For example, length 100
		// with HeaderLength 36 and 4 padding bytes gives PayloadLength 60.
		PayloadLength = length - HeaderLength - PaddingLength;
		IsDisposed = false;
	}
}
