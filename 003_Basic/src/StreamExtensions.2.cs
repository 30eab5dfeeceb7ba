using System;
using System.IO;
using Gardalor;
using Basic.Data;

/// <summary>
/// Методы расширения для потоков
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Обертка, считывающий из потока указанное кол-во байт
    /// </summary>
    /// <param name="stream">Поток, из которого необходимо считать</param>
    /// <param name="buffer">Буфер, в который будут считаны данные</param>
    /// <param name="offset">Количество байт (смещение), начиная с которых необходимо заполнить буфер</param>
    /// <param name="count">Кол-во байт, которое необходимо считать</param>
    /// <exception cref="EndOfStreamException">Контакт с потоком закрыт</exception>
    public static void ReadFully(this Stream stream, byte[] buffer, int offset, int count)
    {
        // Stream.Read may return fewer bytes than asked for, so the loop repeats until exactly
        // count bytes have arrived. A count of zero returns at once.
        while (count != 0)
        {
            int bytesRead = stream.Read(buffer, offset, count);

            // Zero bytes means the stream has ended before the request was satisfied.
            if (bytesRead == 0)
                throw new EndOfStreamException();

            offset += bytesRead;
            count -= bytesRead;
        }
    }

    /// <summary>
    /// Обертка, считывающий из потока указанное кол-во байт
    /// </summary>
    /// <param name="stream">Поток, из которого необходимо считать</param>
    /// <param name="buffer">Буфер, в который будут считаны данные</param>
    /// <param name="count">Кол-во байт, которое необходимо считать</param>
    /// <exception cref="EndOfStreamException">Контакт с потоком закрыт</exception>
    [Obsolete("Устарело от 19.12.2014. Причина: невозможно быстро понять что count это count, а не offset")]
    public static void ReadFully(this Stream stream, byte[] buffer, int count)
    {
        ReadFully(stream, buffer, 0, count);
    }

    public static void WriteBytes(this Stream stream, ByteDataChunk chunk)
    {
        stream.Write(chunk.Buffer, chunk.BeginOffset, chunk.Length);
    }

    public static void WriteBytes(this Stream stream, IReferencedBytes chunk)
    {
        stream.Write(chunk.Buffer, chunk.Offset, chunk.Length);
    }

    /// <summary>
    /// Обертка для записи данных в поток
    /// </summary>
    /// <param name="stream">Поток, куда данные необходимо записать</param>
    /// <param name="data">Массив, данные из которого необходимо записать в поток</param>
    public static void WriteBytes(this Stream stream, byte[] data)
    {
        // Writes the whole array. A null data argument throws NullReferenceException.
        stream.Write(data, 0, data.Length);
    }
}
