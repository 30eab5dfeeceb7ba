using System;

public class FramePacket
{
    public readonly int signature; //Сигнатура пакета - первые три байта
    public readonly byte[] ControlBytes; //Контрольные байты - первые три байта пакета
    public readonly int Dop1;
    public readonly int dataLength; //Длина данных
    public readonly byte[] data; //массив data

    public FramePacket(byte[] massiv, int offset, int count)
    {
        signature = massiv[offset + 0] | massiv[offset + 1] << 8 | massiv[offset + 2] << 16;
        ControlBytes = new byte[3];
        Buffer.BlockCopy(massiv, offset, ControlBytes, 0, 3);
        Dop1 = massiv[offset + 8] | massiv[offset + 9] << 8;
        dataLength = massiv[offset + 16] | massiv[offset + 17] << 8 | massiv[offset + 18] << 16 | massiv[offset + 19] << 24;
        if (dataLength < 0 || dataLength > count - headerLength || offset + headerLength + dataLength > massiv.Length)
            throw new ArgumentOutOfRangeException("count", "Некорректная длина данных пакета");
        data = new byte[dataLength];
        Buffer.BlockCopy(massiv, offset + headerLength, data, 0, dataLength);
    }

    public static readonly int headerLength = 20;
    public static readonly int SyncSignature = 511; //Значение сигнатуры пакета в десятичной записи
    public static readonly byte[] KeepAliveMarker = new byte[] { 0xFF, 0x01, 0x00 }; //Значение контрольных байт
}

public class VideoDataFrame
{
    public readonly int frameId;
    public readonly byte[] data;

    //конструктор видеопакета H264
    public VideoDataFrame(byte[] massiv, int offset, int count)
    {
        frameId = massiv[offset + 12] | massiv[offset + 13] << 8 | massiv[offset + 14] << 16 | massiv[offset + 15] << 24; //номер видеокадра
        data = new byte[count - headerLength]; //Весь массив кадра без заголовка
        Buffer.BlockCopy(massiv, offset + headerLength, data, 0, data.Length);
    }

    public static readonly int headerLength = 16;
}

public class AudioDataFrame
{
    public readonly int frameId; //Номер аудио-кадра
    public readonly byte[] data; //Массив данных без заголовка

    //Конструктор аудиопакета без заголовка
    public AudioDataFrame(byte[] massiv, int offset, int count)
    {
        frameId = massiv[offset + 4] | massiv[offset + 5] << 8 | massiv[offset + 6] << 16 | massiv[offset + 7] << 24; //номер аудиокадра
        data = new byte[count - headerLength];
        Buffer.BlockCopy(massiv, offset + headerLength, data, 0, data.Length); //Весь массив кадра без заголовка
    }

    public static readonly int headerLength = 8;
}

public class PayloadFrame
{
    public readonly byte[] data;

    //конструктор пакета
    public PayloadFrame(byte[] massiv, int offset, int count)
    {
        data = new byte[count - headerLength];
        Buffer.BlockCopy(massiv, offset + headerLength, data, 0, data.Length);
    }

    public static readonly int headerLength = 8;
}
