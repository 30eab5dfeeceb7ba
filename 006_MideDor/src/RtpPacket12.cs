using System;

/// <summary>
/// Parses the fixed RTP header of one packet inside a larger buffer and works out where the payload
/// starts and how long it is. It keeps a reference to the caller's array rather than copying it.
/// </summary>
public class RtpPacket12
{
	#region Поля

	//Расположение в пакете
	public readonly byte Version = 2;
	public readonly bool HasPadding;		//0 - отсутствует в пакете, 1 - размер данных включееит паддинг и увеличивается в соответсвтии с размером паддинга
	public readonly bool HasExtension;		//0 - расширение отстуствует, 1 - добавлено 1 расширение между вершиной заголовка и изображением
	public readonly byte CsrcCount;		//Счетчик источника CSCR
	public readonly bool Marker;		//1 - новое изображение данных
	public readonly byte PayloadType = 96;
	public readonly ushort SequenceNumber;		//Увеличивается с каждым пакетом
	public readonly uint Timestamp;		//Помогает в синхронизации порядка пакетов
	public readonly uint Ssrc;
	public readonly int HeaderLength = 12;	//12 + 4 * CSRC (+ расширение) - длина заголовка
	//RTPExtension 'X' Bit
	public readonly int ExtensionProfile;
	public readonly int ExtensionLength;
	public readonly byte[] ExtensionData;				//Содержит данные расширения

	public readonly int PayloadOffset;					//Индекс первого байта в массиве данных
	public readonly int PayloadLength;					//Размер полезной нагрузки
	public readonly byte PaddingLength;					//Размер паддинга
	public readonly byte[] PacketBytes;					//Массив данных пакета
	
	public bool NeedsRefresh;
	#endregion

	#region Конструкторы

	public RtpPacket12(byte[] inputData, Int32 index, Int32 inputRTPPacketLength)
	{
		PacketBytes = inputData;
		
		// Twelve bytes is the fixed header. The range check guarantees that every later read at
		// index plus an offset below the packet length stays inside the array.
		if (inputData == null || inputRTPPacketLength < 12 || index < 0 || inputData.Length - index < inputRTPPacketLength)
		{
			throw (new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"));
		}

		Version = (byte)(inputData[index] >> 6);

		if ((inputData[index] & 0x20) == 0x20)
		{
			HasPadding = true;
		}

		if (HasPadding)
		{
			// With the padding bit set, the last byte of the packet holds the padding count, and
			// that count includes the byte itself.
			PaddingLength = inputData[index + inputRTPPacketLength - 1];
		}

		if ((inputData[index] & 0x10) == 0x10)
		{
			HasExtension = true;
		}
		
		CsrcCount = (byte)(inputData[index] & 0x0f);

		// Each CSRC entry is 4 bytes, so a count of 3 gives 12 + 12 = 24 header bytes. The count
		// is at most 15 because it comes from the low four bits.
		HeaderLength = 12 + (4 * CsrcCount);

		if (HeaderLength > inputRTPPacketLength)
		{
			throw (new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"));
		}

		if (HasExtension)
		{
			// The extension header needs 4 more bytes (profile and length) before its length can
			// be read.
			if (HeaderLength + 4 > inputRTPPacketLength)
			{
				throw (new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"));
			}
			ExtensionProfile = inputData[index + HeaderLength] << 8 | inputData[index + HeaderLength + 1];
			// The length field counts 32-bit words, so a field value of 2 means 8 bytes of
			// extension data.
			ExtensionLength = 4 * (inputData[index + HeaderLength + 2] << 8 | inputData[index + HeaderLength + 3]);
			if (ExtensionLength > inputRTPPacketLength - HeaderLength - 4)
			{
				throw (new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"));
			}
			ExtensionData = new byte[ExtensionLength];
			// The data starts after the 2-byte profile and the 2-byte length.
			System.Buffer.BlockCopy(inputData, index + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
			//offset increasing for RTP extension
			HeaderLength = HeaderLength + 4 + ExtensionLength;
		}

		if (inputData[index + 1] >> 7 == 1)
		{
			Marker = true;
		}
		
		PayloadType = (byte)(inputData[index + 1] & 0x7F);
		
		SequenceNumber = (UInt16)(inputData[index + 2] << 8 | inputData[index + 3]);
		
		Timestamp = (UInt32) inputData[index + 4] << 24 | (UInt32) inputData[index + 5] << 16 | (UInt32) inputData[index + 6] << 8 | inputData[index + 7];
		
		Ssrc = (UInt32) inputData[index + 8] << 24 | (UInt32) inputData[index + 9] << 16 | (UInt32) inputData[index + 10] << 8 | inputData[index + 11];

		// Padding is taken from the tail, so the header plus the padding must fit in the packet.
		// This keeps PayloadLength at zero or above.
		if (HeaderLength + PaddingLength > inputRTPPacketLength)
		{
			throw (new System.Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)"));
		}

		// PayloadOffset is absolute within inputData, not relative to index.
		PayloadOffset = index + HeaderLength;
		PayloadLength = inputRTPPacketLength - HeaderLength - PaddingLength;

		NeedsRefresh = false;
	}
	#endregion
}
