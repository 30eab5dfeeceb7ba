/*
 * Parses an RTP header in place over a buffer owned by the caller, keeping a reference to it
 * instead of copying the payload. The constructor checks the fixed 12-byte header, then the CSRC
 * list, the optional extension and the trailing padding, in that order. It throws a plain
 * Exception whenever a declared length runs past the given length. Consumers read the payload from
 * Buffer through PayloadOffset and PayloadLength.
 */
using System;

public class RtpPacket21
{
	public readonly bool HasPadding;
	public readonly bool HasExtension;
	public readonly byte CsrcCount;
	public bool Marker;
	public readonly byte Version = 2;
	public readonly byte PayloadType = 96;
	public readonly ushort SequenceNumber;
	public readonly uint Timestamp;
	// ID RTP пакета(источника) 
	public readonly uint Ssrc;
	// Тоже ID - если много источников RTP пакетов
	public readonly uint[] Csrcs;
	public readonly byte PaddingLength;
	public readonly byte[] Buffer;
	public readonly int HeaderLength = 12;
	public readonly int PayloadOffset;
	public readonly int PayloadLength;
	public readonly int ExtensionLength;
	public readonly int ExtensionProfile;
	public readonly byte[] ExtensionData;
	public bool IsSynchronized;

	public RtpPacket21(byte[] buffer, int offset, int length)
	{
		this.Buffer = buffer;
		// Если пакет некорректен, выбрасываем исключение!
		if (this.Buffer == null || length < 12 || offset < 0 || offset > this.Buffer.Length - length)
		{
			throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}
		
		// Первый блок - вспомогательный
		Version = (byte)(Buffer[offset] >> 6);
		if ((Buffer[offset] & 32) == 32)
		{
			HasPadding = true;
		}
		if (HasPadding)
		{
			// The padding count is the packet's last byte, so it is read before the header size is
			// known and then checked against it below.
			PaddingLength = Buffer[offset + length - 1];
		}
		if ((Buffer[offset] & 16) == 16)
		{
			HasExtension = true;
		}
		CsrcCount = (byte)(Buffer[offset] & 15);
		// Each CSRC adds four bytes, so CsrcCount 2 gives a 20-byte header.
		HeaderLength = 12 + 4 * CsrcCount;
		// Rejects a header longer than the packet, and padding that would reach back into the
		// header.
		if (HeaderLength > length || PaddingLength > length - HeaderLength)
		{
			throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
		}

		if ((Buffer[offset + 1] >> 7) == 1)
		{
			Marker = true;
		}
		PayloadType = (byte)(Buffer[offset + 1] & 127);

		if (HasExtension)
		{
			if (HeaderLength + 4 > length)
			{
				throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			// The extension starts with a 16-bit profile and a 16-bit length counted in 32-bit
			// words; ExtensionLength 3 copies 12 bytes and grows HeaderLength by 16.
			ExtensionProfile = (int)Buffer[offset + HeaderLength] << 8 | (int)Buffer[offset + HeaderLength + 1];
			ExtensionLength = (int)Buffer[offset + HeaderLength + 2] << 8 | (int)Buffer[offset + HeaderLength + 3];
			ExtensionData = new byte[4 * ExtensionLength];
			// The same bounds rule applies again, now with the extension bytes included.
			if (HeaderLength + 4 + ExtensionData.Length > length || PaddingLength > length - HeaderLength - 4 - ExtensionData.Length)
			{
				throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
			}
			Array.Copy(Buffer, offset + HeaderLength + 4, ExtensionData, 0, ExtensionData.Length);
			// HeaderLength now covers the extension, so PayloadOffset skips past it.
			HeaderLength += 4 + ExtensionData.Length;
		}
		SequenceNumber = (ushort)((int)Buffer[offset + 2] << 8 | (int)Buffer[offset + 3]);

		Timestamp = ((uint)Buffer[offset + 4] << 24 | (uint)Buffer[offset + 5] << 16 | (uint)Buffer[offset + 6] << 8 | (uint)Buffer[offset + 7]);

		Ssrc = ((uint)Buffer[offset + 8] << 24 | (uint)Buffer[offset + 9] << 16 | (uint)Buffer[offset + 10] << 8 | (uint)Buffer[offset + 11]);

		Csrcs = new uint[(int)CsrcCount];
		for (int i = 0; i < (int)CsrcCount; i++)
		{
			Csrcs[i] = ((uint)Buffer[offset + 12 + 4 * i] << 24 | (uint)Buffer[offset + 13 + 4 * i] << 16 | (uint)Buffer[offset + 14 + 4 * i] << 8 | (uint)Buffer[offset + 15 + 4 * i]);
		}

		// Третий блок - полезная нагрузка? - payload (б)
		PayloadOffset = offset + HeaderLength;
		// Example: length 100, no CSRCs or extension, padding 4 gives an 84-byte payload at offset
		// + 12.
		PayloadLength = length - HeaderLength - PaddingLength;

		IsSynchronized = false;
	}
}
