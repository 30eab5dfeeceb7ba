using System;
using System.IO;
using MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser;

namespace MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser
{
    #region enum IncomingBorder
    /// <summary>
    /// Определяет, какие граничные последовательности байтов включаются в прочитанный фрагмент.
    /// </summary>
    public enum IncomingBorder
    {
        NoBorders,
        First,
        Last,
        Both
    } 
    #endregion
}

public class DelimitedStreamReader : FrameReaderBase
{
    #region Protected Fields

    // последовательности байтов, сигнализирующие о начале и конце фрагмента.
    protected byte[] StartMarker;
    protected byte[] EndMarker;

    // определяет, какие граничные последовательности включаются в результат
    protected IncomingBorder Border;

    // признаки текущего этапа поиска:
    // true — ищется начальная последовательность.
    protected bool SeekingStart;
    // true — ищется конечная последовательность.
    protected bool _isHttpBodySequence;

    // Позиция найденной начальной последовательности в буфере.
    protected int StartIndex;
    // Позиция найденной конечной последовательности в буфере.
    protected int EndIndex;

    #endregion Protected Fields

    #region Constructor

    public DelimitedStreamReader(Stream stream, byte[] startSequence, byte[] endSequence, IncomingBorder incomingBorder)
        : base(stream)
    {
        // The buffer must hold more than the longer marker before any search runs, so a marker is
        // never matched against a partial tail.
        this.HeaderProbeLength = Math.Max(startSequence.Length, endSequence.Length);
        this.StartMarker = startSequence;
        this.EndMarker = endSequence;
        this.Border = incomingBorder;
        // Изначально ищется начальная последовательность.
        SeekingStart = true;
        _isHttpBodySequence = false;
        StartIndex = -1;
        EndIndex = -1;
    }

    #endregion Constructor

    #region Private and protected methods

    /// <summary>
    /// Returns one frame cut per the Border setting, reading from the stream as needed; returns
    /// null once the stream ends before a full frame.
    /// </summary>
    public override byte[] ReadSegment()
    {
        byte[] copyArray = null;
        bool isGetEnterance = false;

        while (copyArray == null)
        {
            // Если в буфере достаточно байтов для поиска,
            if (AvailableBytes > HeaderProbeLength)
            {
                // Ищем начальную последовательность
                if (SeekingStart)
                {
                    // Поиск начальной последовательности в буфере:
                    StartIndex = ByteSearch.IndexOf(Buffer, StartMarker, FrameStart, AvailableBytes);

                    if (StartIndex == -1)
                    {
                        // Подготовим переменные для перезаписи.
                        FrameStart = BufferEnd - StartMarker.Length;
                        AvailableBytes = BufferEnd - FrameStart;
                    }
                    else
                    {
                        // When the start marker ends exactly at the buffer end, it is moved to
                        // offset 0 so the frame body can be read in after it without running off
                        // the buffer.
                        if (StartIndex + StartMarker.Length == BufferEnd)
                        {
                            System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartMarker.Length);
                            StartIndex = 0;
                            BufferEnd = StartMarker.Length;
                        }
                        FrameStart = StartIndex + StartMarker.Length;
                        AvailableBytes = BufferEnd - FrameStart;
                        SeekingStart = false;
                        _isHttpBodySequence = true;
                        continue;
                    }
                }
                // Если начальная последовательность уже найдена,
                if (_isHttpBodySequence)
                {
                    // ищем конечную последовательность.
                    EndIndex = ByteSearch.IndexOf(Buffer, EndMarker, FrameStart, AvailableBytes);

                    // Если конечная последовательность не найдена,
                    if (EndIndex == -1)
                    {
                        // Подготовим переменные для перезаписи.
                        FrameStart = BufferEnd - EndMarker.Length;
                        AvailableBytes = BufferEnd - FrameStart;
                        isGetEnterance = true;
                    }
                    else
                    {
                        // The next search starts at the end marker itself, so with equal start and
                        // end markers one marker can close a frame and open the next.
                        FrameStart = EndIndex;
                        AvailableBytes = BufferEnd - FrameStart;
                        SeekingStart = true;
                        _isHttpBodySequence = false;

                        int resultArrayLength;
                        switch (Border)
                        {
                            // Результат без начальной и конечной последовательностей.
                            case IncomingBorder.NoBorders:
                                // Example: start marker at 10, length 2, end at 50 gives 38 body
                                // bytes from offset 12.
                                resultArrayLength = EndIndex - (StartIndex + StartMarker.Length);
                                copyArray = new byte[resultArrayLength];
                                System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, copyArray, 0, resultArrayLength);
                                break;
                            // Результат включает начальную последовательность.
                            case IncomingBorder.First:
                                resultArrayLength = EndIndex - StartIndex;
                                copyArray = new byte[resultArrayLength];
                                System.Buffer.BlockCopy(Buffer, StartIndex, copyArray, 0, resultArrayLength);
                                break;
                            // Результат включает конечную последовательность.
                            case IncomingBorder.Last:
                                // Example: start at 10, length 2, end at 50, end length 2 gives 40
                                // bytes from offset 12, ending just after the end marker.
                                resultArrayLength = EndIndex + EndMarker.Length - (StartIndex + StartMarker.Length);
                                copyArray = new byte[resultArrayLength];
                                System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, copyArray, 0, resultArrayLength);
                                break;
                            // Результат включает обе последовательности.
                            case IncomingBorder.Both:
                                resultArrayLength = EndIndex + EndMarker.Length - StartIndex;
                                copyArray = new byte[resultArrayLength];
                                System.Buffer.BlockCopy(Buffer, StartIndex, copyArray, 0, resultArrayLength);
                                break;
                        }

                        // Both indexes go back to -1 so the buffer-shift logic treats the reader
                        // as having no open frame.
                        StartIndex = EndIndex = -1;
                        break;
                    }
                }
            }

            /* Когда байтов в буфере недостаточно для поиска, данные при нехватке места
             * сдвигаются к началу буфера, после чего происходит чтение из потока в буфер.
             */
            if (AvailableBytes <= HeaderProbeLength)
            {
                // While a frame is open, everything from its start marker onward is kept and
                // shifted to offset 0 only when fewer than ReadChunkSize bytes of room remain, so
                // the frame bytes stay contiguous.
                if (StartIndex > 0 && BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, BufferEnd - StartIndex);
                    BufferEnd -= StartIndex;
                    StartIndex = 0;

                    // Если конечная последовательность не была найдена,
                    if (isGetEnterance)
                    {
                        // то поиск продолжится с конца сдвинутых данных.
                        FrameStart = BufferEnd - EndMarker.Length;
                    }
                    else
                    {
                        // After the shift the start marker sits at 0, so the body search resumes
                        // just past it.
                        FrameStart = StartMarker.Length;
                    }
                    AvailableBytes = BufferEnd - FrameStart;
                    isGetEnterance = false;
                }
                // With no open frame only the unsearched tail from FrameStart is kept when room
                // runs short.
                if (StartIndex == -1 && BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, BufferEnd - FrameStart);
                    BufferEnd -= FrameStart;
                    FrameStart = 0;
                    AvailableBytes = BufferEnd - FrameStart;
                }

                // Читаем очередной блок из потока; если данных больше нет, выходим.
                if (ReadMore(ReadChunkSize) <= 0)
                {
                    break;
                }
            }
        }

        return copyArray;
    }

    #endregion Private and protected methods
}
