using System;

/// <summary>
/// Класс, реализующий функциональность RTP-пакета
/// </summary>
public class RtpPacket14
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="data">Буфер с данными</param>
    /// <param name="startIndex">Начальный смещение данных в буфере</param>
    /// <param name="length">Длина данных от начального смещения</param>
    public RtpPacket14(byte[] data, int startIndex, int length)
    {
        // The packet keeps a reference to the caller's buffer; payload bytes are read later
        // through PayloadOffset and PayloadLength, so the caller must not reuse the buffer while
        // the packet is in use.
        RawData = data;

        // At this point HeaderLength still holds its initializer value of 12, so this check only
        // guarantees the fixed header fits inside data[startIndex .. startIndex+length).
        if ((RawData == null) || (length < HeaderLength) || (startIndex < 0) || (startIndex > RawData.Length - length))
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");

        // The top two bits of the first byte are the version: 0x80 >> 6 gives 2.
        Version = (byte)(RawData[startIndex] >> 6);
        if ((RawData[startIndex] & 0x20) == 0x20)
            HasPadding = true;

        // The padding count is the last byte of the packet itself, so it counts itself. For
        // example, 3 trailing bytes ending in 0x03 give PaddingLength 3.
        if (HasPadding)
            PaddingLength = RawData[startIndex + length - 1];

        if ((RawData[startIndex] & 0x10) == 0x10)
            HasExtension = true;
        // The low four bits give the CSRC count, 0..15, so the header grows by up to 60 bytes.
        CsrcCount = (byte)(RawData[startIndex] & 0x0F);

        // For example, CsrcCount 2 gives 12 + 8 = 20 bytes before any extension.
        HeaderLength = 12 + 4 * CsrcCount;

        // This second check is needed because the CSRC list can push the header past the length
        // that passed the first check.
        if (length < HeaderLength)
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");

        if (HasExtension) // здесь обрабатываются Payload-appropriate Headers, см. http://www.urfix.ru/rtp-payloads-summary-sip/
        {
            // The extension preamble is 4 bytes: a 16-bit profile followed by a 16-bit length.
            if (length - HeaderLength < 4)
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            ExtensionProfile = (RawData[startIndex + HeaderLength] << 8) | RawData[startIndex + HeaderLength + 1];
            // The length field counts 32-bit words, so a field value of 3 means 12 bytes of
            // extension data follow the preamble.
            ExtensionLength = 4 * ((RawData[startIndex + HeaderLength + 2] << 8) | RawData[startIndex + HeaderLength + 3]);
            if (length - HeaderLength - 4 < ExtensionLength)
                throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");
            ExtensionData = new byte[ExtensionLength];
            // The copy starts after the 2-byte profile and the 2-byte length, which is why the
            // offset adds 2 + 2.
            Buffer.BlockCopy(RawData, startIndex + HeaderLength + 2 + 2, ExtensionData, 0, ExtensionLength);
            // HeaderLength must grow only after the extension bytes are copied, because the
            // offsets above are based on the header without the extension.
            HeaderLength += 4 + ExtensionLength;
        }

        // Padding must fit in what is left after the full header, otherwise PayloadLength below
        // would be negative.
        if (length - HeaderLength < PaddingLength)
            throw new Exception("Не могу инициализировать РТП пакет (т.к. заголовок пакета некорректен)");

        if ((RawData[startIndex + 1] >> 7) == 1)
            Marker = true;

        PayloadType = (byte)(RawData[startIndex + 1] & 0x7F);

        // Multi-byte fields are read big-endian (network order): bytes 0x01,0x02 give sequence
        // number 258.
        SequenceNumber = (ushort)((RawData[startIndex + 2] << 8) | RawData[startIndex + 3]);
        Timestamp = (uint)((RawData[startIndex + 4] << 24) | (RawData[startIndex + 5] << 16) | (RawData[startIndex + 6] << 8) | RawData[startIndex + 7]);
        Ssrc = (uint)((RawData[startIndex + 8] << 24) | (RawData[startIndex + 9] << 16) | (RawData[startIndex + 10] << 8) | RawData[startIndex + 11]);

        Csrcs = new uint[(int)CsrcCount];
        for (int i = 0; i < CsrcCount; i++)
            Csrcs[i] = (uint)((RawData[startIndex + 12 + 4 * i] << 24) | (RawData[startIndex + 13 + 4 * i] << 16) | (RawData[startIndex + 14 + 4 * i] << 8) | RawData[startIndex + 15 + 4 * i]);

        // PayloadOffset is absolute within RawData, not relative to startIndex.
        PayloadOffset = startIndex + HeaderLength;
        // For example, length 100, a 12-byte header and 4 bytes of padding give PayloadLength 84.
        // The value can be 0.
        PayloadLength = length - HeaderLength - PaddingLength;

        IsCorrupt = false;
    }
    // Первый байт: V,P,X,CC (2+1+1+4=8bit)
    // Второй байт: M,PT        (1+7=8bit)
    // Следующие 16 бит: sequence number
    // Следующие 32 бита: timestamp
    // Следующие 32 бита: SSRC

    /// <summary>
    /// Версия протокола (обычно равна 2)
    /// </summary>
    public readonly byte Version = 2;

    /// <summary>
    /// Флаг заполнения (добавления в конце пакета лишних пустных байт, для отсутствия возможности идентификации начала пакета в &quot;сторонней&quot; структуре), а также количество дополнительных байт в конце пакета
    /// </summary>
    public readonly bool HasPadding;
    /// <summary>
    /// Длина дополнительных байт в конце пакета (если они есть)
    /// </summary>
    public readonly byte PaddingLength;

    /// <summary>
    /// Флаг, указывающий на то, что пакет содержит дополнительный заголовок (см. http://www.urfix.ru/rtp-payloads-summary-sip/)
    /// </summary>
    public readonly bool HasExtension;

    /// <summary>
    /// Количество элементов CSRC
    /// </summary>
    public readonly byte CsrcCount;

    /// <summary>
    /// Флаг, указывающий на то, что данный пакет - маркерный.<br />
    /// Например, для видео это может быть конец кадра; для аудио - заполнение паузы.
    /// </summary>
    public bool Marker;
    /// <summary>
    /// Тип payload для RTP-пакета, например, значение 96 может означать h264-видеоданные<br />
    /// Согласно https://tools.ietf.org/html/rfc3551, "This profile reserves payload type numbers in the range 96-127 exclusively for dynamic assignment. Applications SHOULD first use values in this range for dynamic payload types. Those applications which need to define more than 32 dynamic payload types MAY bind codes below 96, in which case it is RECOMMENDED that unassigned payload type numbers be used first. However, the statically assigned payload types are default bindings and MAY be dynamically bound to new encodings if needed. Redefining payload types below 96 may cause incorrect results if so the receiver does not reset after seeing an indication to do so."
    /// </summary>
    public readonly byte PayloadType = 96;
    /// <summary>
    /// Номер пакета данных
    /// </summary>
    public readonly ushort SequenceNumber;
    /// <summary>
    /// Метка времени
    /// </summary>
    public readonly uint Timestamp;

    /// <summary>
    /// Идентификатор синхронизации (источника)
    /// </summary>
    public readonly uint Ssrc;

    /// <summary>
    /// Список элементов, которые содержат информацию о тех, кто вносил вклад в текущий объект
    /// </summary>
    public readonly uint[] Csrcs;

    /// <summary>
    /// Буфер необработанных данных пакета
    /// </summary>
    public readonly byte[] RawData;
    /// <summary>
    /// Индекс отправляемых данных в массиве необработанных данных
    /// </summary>
    public readonly int PayloadOffset;
    /// <summary>
    /// Длина данных в массиве необработанных данных
    /// </summary>
    public readonly int PayloadLength;
    /// <summary>
    /// Длина заголовка в данном пакете
    /// </summary>
    public readonly int HeaderLength = 12; 

    /// <summary>
    /// Идентификатор дополнительного заголовка (если присутствует)
    /// </summary>
    public readonly int ExtensionProfile;
    /// <summary>
    /// Длина дополнительного заголовка (не включая 2 байта 'длина заголовка' и 2 байта 'ID заголовка')
    /// </summary>
    public readonly int ExtensionLength;
    /// <summary>
    /// Данные из дополнительного заголовка (если присутствует)
    /// </summary>
    public readonly byte[] ExtensionData;

    /// <summary>
    /// Флаг, указывающий, был ли отправлен данный пакет.
    /// </summary>
    public bool IsCorrupt;
}
