#nullable disable

using System;

/// <summary>
/// Представляет объект для работы с пакетом RTP.
/// </summary>
///
public class RtpPacket20
{
    /// <summary>
    /// Инициализирует новый экземпляр класса.
    /// </summary>
    /// <param name="data">Пакет с RTP-данными.</param>
    /// <param name="position">Позиция в массиве <paramref name="data"/>.</param>
    /// <param name="length">Длина пакета в массиве <paramref name="data"/>.</param>
    ///
    public RtpPacket20(byte[] data, int position, int length)
    {
        RawData = data;

        // The check happens before HeaderLength is raised by CSRC entries or an extension, so here
        // it tests only the fixed 12-byte header.
        if (RawData == null || position < 0 || length < HeaderLength || length > RawData.Length - position)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        Version = (byte)(RawData[position] >> 6);

        if ((RawData[position] & 0x20) == 0x20)
        {
            HasPadding = true;
        }
        
        if (HasPadding)
        {
            // The last byte of the packet holds the padding count; it is checked against the
            // length only once the full header size is known.
            PaddingLength = RawData[position + length - 0x1];
        }

        if ((RawData[position] & 0x10) == 0x10)
        {
            HasExtension = true;
        }

        CsrcCount = (byte)(RawData[position] & 0xF);

        // Each CSRC identifier adds 4 bytes; with CsrcCount 3 the header is 12 + 12 = 24 bytes.
        HeaderLength = HeaderLength + 0x4 * CsrcCount;

        if (HeaderLength > length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        if (HasExtension)
        {
            if (HeaderLength + 0x4 > length)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }

            ExtensionProfile = RawData[position + HeaderLength] << 0x8 | RawData[position + HeaderLength + 0x1];
            // The extension length on the wire counts 32-bit words, so a value of 2 means 8 bytes
            // of extension data after its 4-byte header.
            ExtensionLength = 0x4 * (RawData[position + HeaderLength + 0x2] << 0x8 | RawData[position + HeaderLength + 0x3]);

            if (HeaderLength + 0x4 + ExtensionLength > length)
            {
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            }

            ExtensionData = new byte[ExtensionLength];
            // The copy skips the 2-byte profile and the 2-byte length that sit in front of the
            // extension data.
            Buffer.BlockCopy(RawData, position + HeaderLength + 0x2 + 0x2, ExtensionData, 0, ExtensionLength);
            HeaderLength = HeaderLength + 0x4 + ExtensionLength;
        }

        if (RawData[position + 0x1] >> 0x7 == 0x1)
        {
            Marker = true;
        }
        PayloadType = (byte)(RawData[position + 0x1] & 0x7F);
        SequenceNumber = (ushort)(RawData[position + 0x2] << 0x8 | RawData[position + 0x3]);
        Timestamp = (uint)RawData[position + 0x4] << 0x18 | (uint)RawData[position + 0x5] << 0x10 | (uint)RawData[position + 0x6] << 0x8 | RawData[position + 0x7];
        SyncSourceId = (uint)RawData[position + 0x8] << 0x18 | (uint)RawData[position + 0x9] << 0x10 | (uint)RawData[position + 0xA] << 0x8 | RawData[position + 0xB];

        // Stops a padding count larger than the data left after the header, which would make
        // PayloadLength negative.
        if (HeaderLength + PaddingLength > length)
        {
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
        }

        PayloadOffset = position + HeaderLength;
        // For example, length 100 with a 12-byte header and 4 bytes of padding gives PayloadLength
        // 84.
        PayloadLength = length - HeaderLength - PaddingLength;
        IsConsumed = false;
    }

    /// <summary>
    /// Параметр выравнивания.
    /// </summary>
    ///
    public readonly bool HasPadding;

    /// <summary>
    /// Параметр расширения.
    /// </summary>
    ///
    public readonly bool HasExtension;

    /// <summary>
    /// Количество CSRC-идентификаторов.
    /// </summary>
    ///
    public readonly byte CsrcCount;

    /// <summary>
    /// Маркер полезного содержимого.
    /// </summary>
    ///
    public readonly bool Marker;

    /// <summary>
    /// Номер последовательности пакета в RTP-соединении.
    /// </summary>
    ///
    public readonly ushort SequenceNumber;

    /// <summary>
    /// Временной маркер (timestamp) пакета в потоке.
    /// </summary>
    ///
    public readonly uint Timestamp;

    /// <summary>
    /// Идентификатор источника синхронизации (SSRC).
    /// </summary>
    ///
    public readonly uint SyncSourceId;

    /// <summary>
    /// Длина выравнивания.
    /// </summary>
    ///
    public readonly byte PaddingLength;

    /// <summary>
    /// Пакет RTP-данных.
    /// </summary>
    ///
    public readonly byte[] RawData;

    /// <summary>
    /// Позиция начала RTP-данных в пакете.
    /// </summary>
    ///
    public readonly int PayloadOffset;

    /// <summary>
    /// Длина RTP-данных в пакете.
    /// </summary>
    ///
    public readonly int PayloadLength;

    /// <summary>
    /// Параметр заголовка расширения.
    /// </summary>
    ///
    public readonly int ExtensionProfile;

    /// <summary>
    /// Параметр длины расширения заголовка.
    /// </summary>
    ///
    public readonly int ExtensionLength;

    /// <summary>
    /// Расширения заголовков.
    /// </summary>
    ///        
    public readonly byte[] ExtensionData;

    /// <summary>
    /// Параметр, указывающий, был ли пакет уже обработан.
    /// </summary>
    ///        
    public bool IsConsumed;

    public readonly byte Version = 0x2; // Версия протокола.

    /// <summary>
    /// This is only an initial value; the constructor always overwrites it with the low 7 bits of
    /// the second byte.
    /// </summary>
    public readonly byte PayloadType = 0x60; // Тип содержимого.

    /// <summary>
    /// Starts at the 12-byte fixed header, and the constructor grows it by the CSRC list and the
    /// extension.
    /// </summary>
    public readonly int HeaderLength = 0xC; // Длина RTP заголовка.
}
