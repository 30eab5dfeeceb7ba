using System;
using System.IO;

/// <summary> Класс парсит входной поток видеокамеры в кадры </summary>
public class FrameStreamReader
{
    /// <summary> Поток, из которого извлекаются кадры </summary>
    protected Stream sourceStream;

    /// <summary> Буфер </summary>
    protected byte[] buffer;
    /// <summary> Максимальный размер буффера </summary>
    protected const int MaxFrameSize = 20 * 1024 * 1024;

    protected int minimumScanLength;
    /// <summary> Приращение размера буфера </summary>
    protected const int ReadChunkSize = 100 * 1024;

    /// <summary> Кол-во содержательных байтов в буфере </summary>
    protected int bufferEnd;

    /// <summary> Кол-во ещё не разобранных байтов в буфере </summary>
    protected int pendingBytes;

    protected int readPosition;

    protected int bufferCapacity = 256 * 1024;

    /// <summary> Конструктор класса FrameStreamReader </summary>
    public FrameStreamReader(Stream inputStream)
    {
        sourceStream = inputStream;
        buffer = new byte[bufferCapacity];
        readPosition = 0;
        bufferEnd = 0;
        pendingBytes = 0;
    }

    /// <summary> Считывает порцию байтов из исходного потока в буффер </summary>
    public virtual int ReadChunk(int count)
    {
        EnsureBufferSize(count);
        int bytesRead = sourceStream.Read(buffer, bufferEnd, count);
        bufferEnd += bytesRead;
        pendingBytes = bufferEnd - readPosition;
        return bytesRead;
    }

    public void EnsureBufferSize(int count)
    {
        while ((bufferCapacity - bufferEnd) < count)
        {
            if (bufferCapacity > MaxFrameSize)
                throw new IOException("Буффер кадров достиг " + bufferCapacity.ToString() + " б (камера шлёт неверные данные)");
            Array.Resize(ref buffer, bufferCapacity + count);
            bufferCapacity += count;
        }
    }

    /// <summary> Увеличивает размер буффера порциями в count байт. Проверяет, чтобы размер не превышал MaxFrameSize байт. </summary>
    public void EnsureBufferSize(byte[] buff, int dataLength, int begin, int count)
    {
        for (; dataLength - begin < count; dataLength += count)
        {
            if (dataLength > MaxFrameSize)
                throw new IOException("Буффер кадров достиг " + dataLength.ToString() + " б (камера шлёт неверные данные)");
            Array.Resize(ref buff, dataLength + count);
        }
    }

    /// <summary> Возвращает следующий кадр, извлечённый из входного потока </summary>
    public virtual byte[] ReadBuffer()
    {
        return null;
    }
}
