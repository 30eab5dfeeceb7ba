using System;
using System.IO;
using Basic.Data;
using Gardalor;

/// <summary>
/// Contains extension methods that simplify working with <see cref="Stream"/>
/// </summary>
public static class StreamExtensions
{
  /// <summary>
  /// Reads a specified number of bytes from the current stream and writes them to 
  /// a specified byte array at specified position
  /// </summary>
  /// <param name="stream">Stream that bytes are read from</param>
  /// <param name="buffer">The array to which bytes are written</param>
  /// <param name="offset">The byte offset in buffer at which to begin writing</param>
  /// <param name="count">The number of bytes to read</param>
  /// <exception cref="EndOfStreamException">count bytes have not been read from stream</exception>
  public static void ReadExactly(this Stream stream, byte[] buffer, int offset, int count)
  {
    // Stream.Read may return fewer bytes than asked, so the loop repeats until count reaches zero.
    // A count of zero reads nothing.
    while (count != 0)
    {
      var justRead = stream.Read(buffer, offset, count);
      // A zero result means end of stream. Bytes read before that stay in the buffer, and the
      // stream position has already advanced past them.
      if (justRead == 0)
        throw new EndOfStreamException();

      // Offset and count move together, so the remaining reads continue right after the data
      // already received.
      offset += justRead;
      count -= justRead;
    }
  }

  #region IReferencedBytes

  /// <summary>
  /// Читает из потока данные к указанную область памяти буфера
  /// </summary>
  /// <param name="stream">Стим, из которого будит чтение блока</param>
  /// <param name="buffer">Буфер, в котоый будит осущесвлятся чтения</param>
  public static void ReadExactly(this Stream stream, IReferencedBytes buffer)
  {
    // Fills exactly the buffer's Offset..Offset+Length window, or throws EndOfStreamException.
    ReadExactly(stream, buffer.Buffer, buffer.Offset, buffer.Length);
  }

  #endregion

  /// <summary>
  /// Reads a specified number of bytes from the current stream and writes them to 
  /// a specified byte array at specified position
  /// </summary>
  /// <param name="stream">Stream that bytes are read from</param>
  /// <param name="buffer">The array to which bytes are written</param>
  /// <param name="count">The number of bytes to read</param>
  [Obsolete("Устарело от 19.12.2014. Причина: невозможно быстро понять что count это count, а не offset")]
  public static void ReadExactly(this Stream stream, byte[] buffer, int count)
  {
    // Always starts at index 0 of the buffer.
    ReadExactly(stream, buffer, 0, count);
  }

  /// <summary>
  /// Записывает в поток, данные, учитывая границы указанного диапазона
  /// </summary>
  /// <param name="stream">Поток</param>
  /// <param name="buffer">Буфер</param>
  public static void WriteAll(this Stream stream, ByteDataChunk buffer)
  {
    // Writes only the chunk's window, beginning at BeginOffset, not the whole backing array.
    stream.Write(buffer.Buffer, buffer.BeginOffset, buffer.Length);
  } //EndFunc

  #region IReferencedBytes
  /// <summary>
  /// Записывает в поток, данные, учитывая границы указанного диапазона
  /// </summary>
  /// <param name="stream">Поток</param>
  /// <param name="buffer">Буфер</param>
  public static void WriteAll(this Stream stream, IReferencedBytes buffer)
  {
    // Writes only the Offset/Length window of the backing array.
    stream.Write(buffer.Buffer, buffer.Offset, buffer.Length);
  } //EndFunc
  #endregion

  /// <summary>
  /// Записывает в поток весь массив данных
  /// </summary>
  /// <param name="stream">Поток в который будет осуществляться запись</param>
  /// <param name="buffer">Буфер</param>
  public static void WriteAll(this Stream stream, byte[] buffer)
  {
    // Writes the whole array. A null buffer throws.
    stream.Write(buffer, 0, buffer.Length);
  } //EndFunc
}
