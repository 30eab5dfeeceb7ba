using System;

/// <summary>Класс используется для идентификации принятых RTP пакетов</summary>
public abstract class RtpHeader
{
    #region Public Field Members

    /// <summary>Версия RTP</summary>
    public byte Version;
    public byte Padding;
    public byte CsrcBits;
    /// <summary>Тип данных</summary>
    public byte PayloadType;
    /// <summary>Номер пакета в последовательности</summary>
    public int SequenceNumber;

    /// <summary>Конструктор класса</summary>
    public RtpHeader(byte[] b, int index, int count)
    {
        // Top two bits of the first byte; 0x80 gives version 2.
        Version = (byte)(b[index] >> 6);
        Padding = (byte)((b[index] & 0x20) >> 5);
        CsrcBits = (byte)(b[index] & 0x0F);
        PayloadType = b[index + 1];
        // A big-endian 16-bit value: bytes 0x01, 0x02 give 258. Requires index + 3 to lie within
        // b.
        SequenceNumber = b[index + 2] << 8 | b[index + 3];
    }

    /// <summary>Размер заголовка сообщения</summary>
    public static int HeaderLength = 4;

    #endregion
}
