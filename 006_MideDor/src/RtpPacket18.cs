/*
 * Parses an RTP packet header from a slice of a byte array and records where the payload starts
 * and how long it is. Each variable-length part (CSRC list, header extension, padding) is checked
 * against the slice length before it is read. The source array is kept rather than copied, so
 * PayloadOffset indexes into Data. A malformed header raises a plain Exception.
 */
using System;

public class RtpPacket18
{
    public readonly bool HasPadding;
    public readonly bool HasExtension;
    public readonly byte CsrcCount;
    public bool Marker;
    public readonly UInt16 SequenceNumber;
    public readonly UInt32 Timestamp;
    public readonly UInt32 Ssrc;
    public readonly UInt32[] Csrcs;
    public readonly byte PaddingLength;

    public readonly byte[] Data;
    public readonly int PayloadOffset;	// Content offset
    public readonly int PayloadLength;	// Content Size
    public readonly int ExtensionProfile = 0;
    public readonly int ExtensionLength = 0;

    public readonly byte Version = 2;
    public readonly byte PayloadType = 96;
    /// <summary>
    /// Starts at 12, the fixed RTP header size. The constructor's first guard reads this initial
    /// value, and the constructor then recomputes it from the CSRC count and the extension.
    /// </summary>
    public readonly int HeaderLength = 12;
    public readonly byte[] ExtensionData = null; public bool IsEncrypted = false;

    public RtpPacket18(byte[] data, int offset, int length)
    {
        Data = data;

        // The last clause keeps offset + length inside the array. A negative length already fails
        // the first size test.
        if (Data == null || length < HeaderLength || offset < 0 || offset > Data.Length - length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        Version = (byte)(Data[offset] >> 6);

        // Проверка наличия добивки
        if ((Data[offset] & 0x20) == 0x20)
        {
            HasPadding = true;
        }
        if (HasPadding)
        {
            // The last byte of the packet holds the padding count, which is later subtracted from
            // the payload length.
            PaddingLength = Data[offset + length - 1];
        }

        // Проверка наличия расширения
        if ((Data[offset] & 0x10) == 0x10)
        {
            HasExtension = true;
        }
        CsrcCount = (byte)(Data[offset] & 0x0F);
        // Example: a first byte of 0x92 gives version 2, the extension bit set and two CSRCs, so
        // the header is 12 + 8 = 20 bytes before any extension.
        HeaderLength = 12 + (4 * CsrcCount);
        if (HeaderLength > length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        // Получение данных о расширении
        if (HasExtension)
        {
            if (HeaderLength + 4 > length)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            ExtensionProfile = (Data[offset + HeaderLength] << 8) | Data[offset + HeaderLength + 1];
            // The extension length field counts 32-bit words, so a field value of 1 means 4 bytes.
            // With a 12-byte base header the total header becomes 12 + 4 + 4 = 20.
            ExtensionLength = 4 * ((Data[offset + HeaderLength + 2] << 8) | Data[offset + HeaderLength + 3]);
            if (ExtensionLength > length - HeaderLength - 4)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }
            ExtensionData = new byte[ExtensionLength];
            System.Buffer.BlockCopy(Data, (offset + HeaderLength + 4), ExtensionData, 0, ExtensionLength);
            HeaderLength += (4 + ExtensionLength);
        }
        // Извлечение маркера
        if ((Data[offset + 1] >> 7) == 1)
        {
            Marker = true;
        }
        PayloadType = (byte)(Data[offset + 1] & 0x7F);
        SequenceNumber = (UInt16)((Data[offset + 2] << 8) | Data[offset + 3]);
        Timestamp = (UInt32)((Data[offset + 4] << 24) | (Data[offset + 5] << 16) | (Data[offset + 6] << 8) | Data[offset + 7]);
        Ssrc = (UInt32)((Data[offset + 8] << 24) | (Data[offset + 9] << 16) | (Data[offset + 10] << 8) | Data[offset + 11]);
        Csrcs = new UInt32[CsrcCount];
        for (int i = 0; i < CsrcCount; i++)
        {
            Csrcs[i] =
                (UInt32)((Data[offset + (12 + 4 * i)] << 24) |
                (Data[offset + (13 + 4 * i)] << 16) |
                (Data[offset + (14 + 4 * i)] << 8) |
                Data[offset + (15 + 4 * i)]);
        }
        // HeaderLength now includes the CSRCs and the extension, so the padding must fit in what
        // remains. For example, length 100, header 20 and padding 10 give a payload of 70.
        if (PaddingLength > length - HeaderLength)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }
        PayloadOffset = offset + HeaderLength;
        PayloadLength = length - HeaderLength - PaddingLength;

        IsEncrypted = false;
    }
}
