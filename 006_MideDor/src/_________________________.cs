/*
 * Cuts frames out of a byte stream by finding a start marker and then an end marker, returning the
 * bytes between them with either, both or neither marker kept according to the IncomingBorder
 * given. ReadFrame runs a two-state search over the inherited buffer, refilling it from the stream
 * in ReadChunkSize pieces and shifting retained data to the front when free space runs low. The
 * search state and marker positions live in fields, so a partly received frame carries over from
 * one call to the next.
 */
using System;
using System.IO;
using MideDor.DevCon.Privaza.Basic.Parser;

public class ПоточныйКлассДанныхПотока : StreamFrameBuffer
{
    protected byte[] StartMarker;
    protected byte[] EndMarker;
    protected IncomingBorder Border;
    /// <summary>
    /// Exactly one of AwaitingStart and AwaitingEnd is true at a time; they swap each time the
    /// awaited marker is found.
    /// </summary>
    protected bool AwaitingStart;
    protected bool AwaitingEnd;
    /// <summary>
    /// Buffer offsets of the current start and end markers, or -1 when not found; StartIndex stays
    /// set while the end is sought because the frame is copied from it.
    /// </summary>
    protected int StartIndex;
    protected int EndIndex;

    public ПоточныйКлассДанныхПотока(Stream потокПолучения, byte[] беззнаковыйМаркерНачалаРечи, byte[] беззнаковыйМаркерКонцаРечи, IncomingBorder границаПолученноДанных)
        : base(потокПолучения)
    {
        // A search needs more unread bytes than the longer marker, so both marker arrays must be
        // non-null here.
        MinHeaderBytes = Math.Max(беззнаковыйМаркерНачалаРечи.Length, беззнаковыйМаркерКонцаРечи.Length);
        StartMarker = беззнаковыйМаркерНачалаРечи;
        EndMarker = беззнаковыйМаркерКонцаРечи;
        Border = границаПолученноДанных;
        AwaitingStart = true;
        AwaitingEnd = false;
        StartIndex = -1;
        EndIndex = -1;
    }

    public override byte[] ReadFrame()
    {
        byte[] данныеДоМаркера = null;
        bool флагОбнаружениеМаркерНачала = false;

        // Loops until a frame is cut or the stream runs dry, in which case null is returned.
        while (данныеДоМаркера == null)
        {
            #region Читаем данные до маркера начала или конца речи

            // Если доступных данных больше, чем длина маркера, пытаемся обнаружить маркер начала или конца.
            if (AvailableBytes > MinHeaderBytes)
            {
                // Сначала ищем маркер начала.
                // После обнаружения - переходим к поиску конца.
                if (AwaitingStart)
                {
                    // The result is used as a buffer offset, with -1 meaning the marker is absent
                    // from the searched range.
                    StartIndex = ByteSearch.IndexOf2(FrameBuffer, StartMarker, ReadPosition, AvailableBytes);

                    // Если не обнаружено маркера начала - не страшно, поищем его в следующий раз.
                    if (StartIndex == -1)
                    {
                        // Keeps the last StartMarker.Length bytes unread so a marker split across
                        // two reads is still found: with 100 bytes filled and a 4-byte marker, the
                        // search resumes at 96.
                        ReadPosition = BytesFilled - StartMarker.Length;
                        AvailableBytes = BytesFilled - ReadPosition;
                    }
                    else
                    {
                        // Маркер начала лежит в самом конце буфера - переносим его в начало буфера.
                        if (StartIndex + StartMarker.Length == BytesFilled)
                        {
                            // Setting BytesFilled to the marker length discards everything that
                            // preceded the marker.
                            Buffer.BlockCopy(FrameBuffer, StartIndex, FrameBuffer, 0, StartMarker.Length);
                            StartIndex = 0;
                            BytesFilled = StartMarker.Length;
                        }

                        ReadPosition = StartIndex + StartMarker.Length;
                        AvailableBytes = BytesFilled - ReadPosition;

                        AwaitingStart = false;
                        AwaitingEnd = true;
                        // Loops back so the end marker is sought at once in data already buffered
                        // after the start marker.
                        continue;
                    }
                }

                if (AwaitingEnd)
                {
                    EndIndex = ByteSearch.IndexOf2(FrameBuffer, EndMarker, ReadPosition, AvailableBytes);
                    if (EndIndex == -1)
                    {
                        // Same tail-keeping as for the start marker; the flag makes the compaction
                        // below resume at this tail instead of just after the start marker.
                        ReadPosition = BytesFilled - EndMarker.Length;
                        AvailableBytes = BytesFilled - ReadPosition;

                        // Переводим в состояние, когда мы могли обнаружить маркер конца ввиду переполнения буфера.
                        флагОбнаружениеМаркерНачала = true;
                    }
                    else
                    {
                        // Попытка обнаружения маркера накончилась успешно,
                        // делаем необходимые установки чтения.
                        ReadPosition = EndIndex;
                        // Reading resumes at the end marker itself, so its bytes are scanned again
                        // by the next start search.
                        AvailableBytes = BytesFilled - ReadPosition;

                        // Переводим машину конечных состояний в состояние поиска маркера начала
                        AwaitingEnd = false;
                        AwaitingStart = true;

                        // Example with 2-byte markers, StartIndex 10 and EndIndex 20: NoBorders
                        // copies 8 bytes from offset 12, First 10 bytes from 10, Last 10 bytes
                        // from 12, Both 12 bytes from 10.
                        switch (Border)
                        {
                            case IncomingBorder.NoBorders:
                                {
                                    int длинаДанныхБезМаркеров = EndIndex - (StartIndex + StartMarker.Length);
                                    данныеДоМаркера = new byte[длинаДанныхБезМаркеров];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex + StartMarker.Length, данныеДоМаркера, 0, длинаДанныхБезМаркеров);
                                    break;
                                }
                            case IncomingBorder.First:
                                {
                                    int длинаДанныхВключаяКонецМаркера = EndIndex - StartIndex;
                                    данныеДоМаркера = new byte[длинаДанныхВключаяКонецМаркера];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex, данныеДоМаркера, 0, длинаДанныхВключаяКонецМаркера);

                                    break;
                                }
                            case IncomingBorder.Last:
                                {
                                    int длинаДанныхВключаяНачалоМаркера = (EndIndex + EndMarker.Length) - (StartIndex + StartMarker.Length);
                                    данныеДоМаркера = new byte[длинаДанныхВключаяНачалоМаркера];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex + StartMarker.Length, данныеДоМаркера, 0, длинаДанныхВключаяНачалоМаркера);
                                    break;
                                }
                            case IncomingBorder.Both:
                                {
                                    int длинаДанныхВключаяКонецИНачалоМаркера = (EndIndex + EndMarker.Length) - StartIndex;
                                    данныеДоМаркера = new byte[длинаДанныхВключаяКонецИНачалоМаркера];
                                    Buffer.BlockCopy(FrameBuffer, StartIndex, данныеДоМаркера, 0, длинаДанныхВключаяКонецИНачалоМаркера);
                                    break;
                                }
                        }
                        // With both positions at -1, the next call's compaction treats the buffer
                        // as having no frame in progress.
                        StartIndex = EndIndex = -1;

                        // Цикл закончен.
                        break;
                    }
                }
            }

            // Производим чтение данных из потока данных
            if (AvailableBytes <= MinHeaderBytes)
            {
                // Места в буфере мало - сдвигаем данные от маркера начала в начало буфера
                if (StartIndex > 0 && Capacity - BytesFilled < ReadChunkSize)
                {
                    // Runs only when a frame began past offset 0 and fewer than ReadChunkSize
                    // bytes are free; moving it to the front keeps its start marker and partial
                    // body while freeing room.
                    Buffer.BlockCopy(FrameBuffer, StartIndex, FrameBuffer, 0, BytesFilled - StartIndex);
                    BytesFilled -= StartIndex;
                    StartIndex = 0;
                    if (флагОбнаружениеМаркерНачала)
                    {
                        // After an unfinished end search, resume at the kept tail; otherwise
                        // restart the search just after the start marker, now at offset 0.
                        ReadPosition = BytesFilled - EndMarker.Length;
                    }
                    else
                    {
                        ReadPosition = StartMarker.Length;
                    }
                    AvailableBytes = BytesFilled - ReadPosition;
                    флагОбнаружениеМаркерНачала = false;
                }

                // Маркер начала не найден - сдвигаем непрочитанный остаток в начало буфера
                if (StartIndex == -1 && Capacity - BytesFilled < ReadChunkSize)
                {
                    // With no frame in progress, only the unread tail from ReadPosition is worth
                    // keeping, so it alone is moved to the front.
                    Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, BytesFilled - ReadPosition);
                    BytesFilled -= ReadPosition;
                    ReadPosition = 0;
                    AvailableBytes = BytesFilled - ReadPosition;
                }

                // Поток больше не отдает данных - цикл закончен.
                if (FillBuffer(ReadChunkSize) <= 0)
                {
                    // A FillBuffer result of zero or less ends the loop with данныеДоМаркера still
                    // null.
                    break;
                }
            }
            #endregion
        }

        return данныеДоМаркера;
    }
}
