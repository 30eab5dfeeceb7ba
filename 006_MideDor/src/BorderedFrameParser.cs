using System;
using System.Linq;
using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;

// IncomingBorder (the IRZ namespace's, declared nowhere) = 003's pattern parser's (the same four members).
using IncomingBorder = Basic.Parsing.TransportLevel.Pattern.IncomingBorder;

/// <summary>
/// Класс работы с буффером потоковой передачи данных по UDP протоколу. Производит запись с учетом
/// заголовков кадров/пакетов
/// </summary>
public class BorderedFrameParser : UdpFrameBuffer
{
    /// <summary>
    /// Маркер начала первого пакета
    /// </summary>
    protected byte[] StartMarker;

    /// <summary>
    /// Маркер конца последнего пакета
    /// </summary>
    protected byte[] EndMarker;

    /// <summary>
    /// Идёт ли поиск маркера начала кадра
    /// </summary>
    protected bool SearchingStart;

    /// <summary>
    /// Идёт ли поиск маркера конца кадра
    /// </summary>
    protected bool _isMarkerEndFound;

    /// <summary>
    /// Смещение начала первого пакета в буфере
    /// </summary>
    protected int StartIndex;

    /// <summary>
    /// Смещение конца последнего пакета в буфере
    /// </summary>
    protected int EndIndex;

    /// <summary>
    /// Какие маркеры включаются в кадр
    /// </summary>
    protected IncomingBorder Border;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="udpClient">Клиент UDP</param>
    /// <param name="markerStart">Маркер начала кадра</param>
    /// <param name="markerEnd">Маркер конца кадра</param>
    /// <param name="frameType">Какие маркеры включаются в кадр</param>
    public BorderedFrameParser(UdpClient udpClient, byte[] markerStart, byte[] markerEnd, IncomingBorder frameType)
        : base(udpClient)
    {
        // The longest marker sets how many unscanned bytes must be present before a search is
        // worth running.
        MaxMarkerLength = Math.Max(markerStart.Length, markerEnd.Length);
        StartMarker = markerStart;
        EndMarker = markerEnd;
        Border = frameType;
        // The parser starts in start-search mode with no frame bounds; -1 means no marker has been
        // found.
        SearchingStart = true; // Начинается поиск маркера начала кадра
        _isMarkerEndFound = false;
        StartIndex = -1;
        EndIndex = -1;
    }

    /// <summary>
    /// Поиск пакетов с учетом их маркеров
    /// </summary>
    /// <returns>Возвращает массив байт из которого можно сформировать кадр</returns>
    public override byte[] ReadFrame()
    {
        byte[] videoBuffer = null;
        bool isMarked = false;

        // Поиск пакетов начинается для того, чтобы найти пакеты с определенными маркерами
        while (videoBuffer == null)
        {
            // With no more pending bytes than the longest marker, a marker cannot be complete, so
            // more data is received first.
            if (PendingLength > MaxMarkerLength)
            {
                if (SearchingStart)
                {
                    StartIndex = ByteSearch.IndexOf2(Buffer, StartMarker, ScanOffset, PendingLength);

                    if (StartIndex == -1)
                    {
                        // The last StartMarker.Length bytes stay unscanned, so a marker split
                        // across two datagrams is still found.
                        ScanOffset = FilledLength - StartMarker.Length;
                        PendingLength = FilledLength - ScanOffset;
                    }
                    else
                    {
                        // A start marker that ends exactly at the end of the data is moved to the
                        // front of the buffer and everything before it is dropped. This frees
                        // space while no frame bytes have arrived yet.
                        if (StartIndex + StartMarker.Length == FilledLength)
                        {
                            System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartMarker.Length);
                            StartIndex = 0;
                            FilledLength = StartMarker.Length;
                        }

                        // The end marker is searched for only after the start marker, so an end
                        // marker inside the start marker cannot match.
                        ScanOffset = StartIndex + StartMarker.Length;
                        PendingLength = FilledLength - ScanOffset;
                        SearchingStart = false;
                        _isMarkerEndFound = true;
                        continue;
                    }
                }

                if (_isMarkerEndFound)
                {
                    EndIndex = ByteSearch.IndexOf2(Buffer, EndMarker, ScanOffset, PendingLength);

                    if (EndIndex == -1)
                    {
                        // A partial end marker at the tail stays unscanned. isMarked records that
                        // the compaction below must resume the end search near the tail.
                        ScanOffset = FilledLength - EndMarker.Length;
                        PendingLength = FilledLength - ScanOffset;
                        isMarked = true;
                    }
                    else
                    {
                        // The next start search begins at the end marker, not after it.
                        ScanOffset = EndIndex;
                        PendingLength = FilledLength - ScanOffset;
                        SearchingStart = true;
                        _isMarkerEndFound = false;

                        int frameLength;
                        IncomingBorder borders = Border;

                        // Frame length depends on which markers are kept. For example, with
                        // StartIndex 10, a 2-byte start marker, EndIndex 50 and a 2-byte end
                        // marker: NoBorders gives 38, First 40, Last 40 and Both 42.
                        switch (borders)
                        {
                            case IncomingBorder.NoBorders:
                                {
                                    frameLength = EndIndex - (StartIndex + StartMarker.Length);
                                    videoBuffer = new byte[frameLength];
                                    System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, videoBuffer, 0, frameLength);
                                    break;
                                }
                            case IncomingBorder.First:
                                {
                                    frameLength = EndIndex - StartIndex;
                                    videoBuffer = new byte[frameLength];
                                    System.Buffer.BlockCopy(Buffer, StartIndex, videoBuffer, 0, frameLength);
                                    break;
                                }
                            case IncomingBorder.Last:
                                {
                                    frameLength = EndIndex + EndMarker.Length - (StartIndex + StartMarker.Length);
                                    videoBuffer = new byte[frameLength];
                                    System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, videoBuffer, 0, frameLength);
                                    break;
                                }
                            case IncomingBorder.Both:
                                {
                                    frameLength = EndIndex + EndMarker.Length - StartIndex;
                                    videoBuffer = new byte[frameLength];
                                    System.Buffer.BlockCopy(Buffer, StartIndex, videoBuffer, 0, frameLength);
                                    break;
                                }
                        }

                        // Both bounds are reset so the compaction below treats the buffer as
                        // having no open frame.
                        StartIndex = EndIndex = -1;
                        break;
                    }
                }
            }

            if (PendingLength <= MaxMarkerLength)
            {
                // Compaction happens only when free space drops below CompactThreshold. It keeps
                // the open frame from StartIndex onward and moves it to offset 0.
                if (StartIndex > 0 && BufferCapacity - FilledLength < CompactThreshold)
                {
                    // Если в буфере мало свободного места, то сдвигаем данные в его начало
                    System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, FilledLength - StartIndex);
                    FilledLength -= StartIndex;

                    StartIndex = 0;
                    // After the move, the search resumes near the tail if the end search was
                    // already running, otherwise just after the start marker at offset 0.
                    ScanOffset = isMarked ? FilledLength - EndMarker.Length : StartMarker.Length;
                    PendingLength = FilledLength - ScanOffset;

                    isMarked = false;
                }

                // With no open frame, only the bytes from ScanOffset onward are kept, which drops
                // the searched data.
                if (StartIndex == -1 && BufferCapacity - FilledLength < CompactThreshold)
                {
                    System.Buffer.BlockCopy(Buffer, ScanOffset, Buffer, 0, FilledLength - ScanOffset);
                    FilledLength -= ScanOffset;
                    ScanOffset = 0;
                    PendingLength = FilledLength - ScanOffset;
                }

                // A zero-length datagram ends the loop, and ReadFrame then returns null.
                if (ReceiveDatagram() <= 0)
                {
                    // Если нет данных в буфере приёма
                    break;
                }
            }
        }

        return videoBuffer;
    }
}
