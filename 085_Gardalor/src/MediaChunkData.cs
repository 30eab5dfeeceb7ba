using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Предназначен для хранения и работы с данными, которые будут записаны в базу (сериализация/десериализация).
/// </summary>
internal class MediaChunkData
{
    /// <summary>
    /// Размер сериализованного идентификатора кадра.
    /// </summary>
    private const int FrameIdSize = 24;

    /// <summary>
    /// Идентификатор кадра.
    /// </summary>
    public FrameId FrameId;

    /// <summary>
    /// Формат кодирования.
    /// </summary>
    public FrameEncodingFormats EncodingFormat;

    /// <summary>
    /// Дополнительные данные кадра.
    /// </summary>
    public byte[] AdditionalData;

    /// <summary>
    /// Сжатый буфер данных кадра формата <see cref="EncodingFormat"/>.
    /// </summary>
    public byte[] UndecodedRefData;

    /// <summary>
    /// Сериализует структуру данных <see cref="MediaChunkData" /> в массив байт <paramref name="buffer" />, начиная с позиции <paramref name="offset" />.
    /// </summary>
    /// <param name="buffer">Буфер.</param>
    /// <param name="offset">Смещение в буфере <paramref name="buffer" />, начиная с которой, буфер <paramref name="buffer" /> будет заполняться данными.</param>
    public void WriteTo(byte[] buffer, int offset)
    {
        // Layout: header, 24-byte frame id, format int, additional-data length int plus bytes,
        // data length int plus bytes. ReadFrom must follow the same order.
        int pos = offset;

        // The header records SerializedSize, so buffer must hold at least that many bytes from
        // offset.
        SerializationHelper.WriteHeader(buffer, ref pos, SerializedSize);

        Buffer.BlockCopy(FrameId.ToByteArray(), 0, buffer, pos, FrameIdSize);
        pos += FrameIdSize;

        Buffer.BlockCopy(BitConverter.GetBytes((int)EncodingFormat), 0, buffer, pos, sizeof(int));
        pos += sizeof(int);

        // Null additional data is written as length 0, so it reads back as null and the difference
        // between null and empty is lost.
        Buffer.BlockCopy(BitConverter.GetBytes((AdditionalData == null) ? (int)0 : AdditionalData.Length), 0, buffer, pos, sizeof(int));
        pos += sizeof(int);

        if (AdditionalData != null)
        {
            Buffer.BlockCopy(AdditionalData, 0, buffer, pos, AdditionalData.Length);
            pos += AdditionalData.Length;
        }

        // UndecodedRefData must not be null here, or the write throws.
        Buffer.BlockCopy(BitConverter.GetBytes(UndecodedRefData.Length), 0, buffer, pos, sizeof(int));
        pos += sizeof(int);

        Buffer.BlockCopy(UndecodedRefData, 0, buffer, pos, UndecodedRefData.Length);
    }

    /// <summary>
    /// Десериализует <see cref="MediaChunkData" /> из массива байт <paramref name="buffer" />, начиная с позиции <paramref name="offset" />.
    /// </summary>
    /// <param name="buffer">Буфер.</param>
    /// <param name="offset">Смещение в буфере <paramref name="buffer" />, начиная с которой, байты данных <see cref="MediaChunkData" /> записаны в буфер <paramref name="buffer" />.</param>
    public void ReadFrom(byte[] buffer, int offset)
    {
        // The fields are read in the same order WriteTo writes them.
        int pos = offset;

        int recordSize = 0;
        // recordSize is read but not used to check the following lengths.
        SerializationHelper.ReadHeader(buffer, ref pos, ref recordSize);

        FrameId.FromByteArray(buffer, pos);
        pos += FrameIdSize;

        EncodingFormat = (FrameEncodingFormats)BitConverter.ToInt32(buffer, pos);
        pos += sizeof(int);

        int additionalDataLength = BitConverter.ToInt32(buffer, pos);
        pos += sizeof(int);

        // A length of zero or less leaves AdditionalData null.
        if (additionalDataLength > 0)
        {
            AdditionalData = new byte[additionalDataLength];
            Buffer.BlockCopy(buffer, pos, AdditionalData, 0, additionalDataLength);
            pos += additionalDataLength;
        }
        else
            AdditionalData = null;

        int dataLength = BitConverter.ToInt32(buffer, pos);
        pos += sizeof(int);

        UndecodedRefData = new byte[dataLength];
        Buffer.BlockCopy(buffer, pos, UndecodedRefData, 0, dataLength);
    }

    /// <summary>
    /// Размер сериализованной структуры данных <see cref="MediaChunkData"/>.
    /// </summary>
    public int SerializedSize
    {
        get
        {
            // Example: with a header of h bytes, 10 bytes of additional data and 1000 bytes of
            // frame data, the size is h + 24 + 4 + 4 + 10 + 4 + 1000 = h + 1046.
            return  SerializationHelper.GetHeaderSize() +
                    FrameIdSize +
                    sizeof(int) +
                    sizeof(int) + ((AdditionalData == null) ? (int)0 : AdditionalData.Length) +
                    sizeof(int) + UndecodedRefData.Length;
        }
    }

    /// <summary>
    /// Сравнивает текущий объект с другим объектом того же типа.
    /// </summary>
    /// <param name="other">Объект для сравнения.</param>
    /// <returns>Значение true, если текущий объект равен параметру other. В противном случае — значение false.</returns>
    public bool IsSameChunk(object other)
    {
        var otherAsThis = other as MediaChunkData;

        if (otherAsThis == null)
            return false;

        // The cheap fields and lengths are compared first; bytes are compared only if these match.
        bool fullEquality =
            otherAsThis.EncodingFormat.Equals(EncodingFormat) &&
            otherAsThis.FrameId.Equals(FrameId) &&
            otherAsThis.UndecodedRefData.Length == UndecodedRefData.Length;

        if (fullEquality)
        {
            // Null and an empty array count as equal additional data; null against a non-empty
            // array does not.
            if (otherAsThis.AdditionalData != null || AdditionalData != null)
            {
                if ((otherAsThis.AdditionalData == null && (AdditionalData == null || AdditionalData.Length == 0)) ||
                    (AdditionalData == null && (otherAsThis.AdditionalData == null || otherAsThis.AdditionalData.Length == 0)))
                {
                    // Считаем, что пустые массивы и нуллы - это одно и то же для нашего случая.
                }
                else if (otherAsThis.AdditionalData != null && AdditionalData != null)
                    fullEquality = otherAsThis.AdditionalData.Length == AdditionalData.Length;
                else
                    fullEquality = false;
            }
        }

        if (fullEquality)
        {
            if (otherAsThis.AdditionalData != null && AdditionalData != null)
            {
                for (int i = 0; i < otherAsThis.AdditionalData.Length; i++)
                {
                    if (!otherAsThis.AdditionalData[i].Equals(AdditionalData[i]))
                        return false;
                }
            }

            // The lengths are already known to be equal here, so indexing both arrays is in range.
            for (int i = 0; i < otherAsThis.UndecodedRefData.Length; i++)
            {
                if (!otherAsThis.UndecodedRefData[i].Equals(UndecodedRefData[i]))
                    return false;
            }

            return true;
        }

        return false;
    }
}
