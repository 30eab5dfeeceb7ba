/*
 * Cuts frames out of a byte stream by searching the shared buffer for a start marker and then an
 * end marker, returning the bytes between them with or without the markers as the IncomingBorder
 * value selects. ReadFrame keeps its search state across calls in ExpectingStart, ExpectingEnd and
 * StartIndex, so a frame whose markers arrive in separate reads is completed on a later pass of
 * its loop. When too few unread bytes remain, it compacts the buffer and appends data through the
 * base ReadFromStream. It returns null once the stream yields no more bytes.
 */
using System;
using System.IO;
using MideDor.DevCon.SimpleIP.Basic.Parser;

public class BorderedFrameReader5 : FrameReaderBase
{
    protected byte[] StartMarker;
    protected byte[] EndMarker;
    protected IncomingBorder Border;
    protected bool ExpectingStart;
    protected bool ExpectingEnd;

    protected int StartIndex;
    protected int EndIndex;

    public BorderedFrameReader5(Stream s, byte[] start_sign, byte[] close_sign, IncomingBorder border) : base(s)
    {
        // The larger marker length is the smallest unread tail kept between searches, so Available
        // must exceed it before any search runs.
        MinHeaderLength = Math.Max(start_sign.Length, close_sign.Length);
        StartMarker = start_sign;
        EndMarker = close_sign;

        Border = border;
        // The reader starts by looking for a start marker; StartIndex and EndIndex of -1 mean no
        // marker is held in the buffer.
        ExpectingStart = true;
        ExpectingEnd = false;
        StartIndex = -1;
        EndIndex = -1;
    }

    public override byte[] ReadFrame()
    {
        byte[] result = null;
        // Set only during this call, when an end search missed; it decides where the end search
        // resumes after compaction.
        bool bWasToEnd = false;
        while (result == null)
        {

            if (Available > MinHeaderLength) // Есть что-то кроме заголовка
            {
                if (ExpectingStart)
                {
                    StartIndex = ByteSearch.IndexOf2(Buffer, StartMarker, ReadPosition, Available);

                    if (StartIndex == -1)
                    {
                        // On a miss, the last StartMarker.Length bytes stay unread so that a
                        // marker split across two reads is found once more bytes arrive. Available
                        // then drops to the marker length, which forces a read.
                        ReadPosition = BufferEnd - StartMarker.Length;
                        Available = BufferEnd - ReadPosition;
                    }
                    else
                    {
                        // A marker that ends exactly at BufferEnd is moved to offset 0 and
                        // everything before it is dropped, since no frame data follows it yet.
                        if (StartIndex + StartMarker.Length == BufferEnd) // Если это у нас первая граница была end
                        {
                            System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartMarker.Length);
                            StartIndex = 0;
                            BufferEnd = StartMarker.Length;
                        }

                        // The end search starts just past the start marker; continue re-tests
                        // Available before searching.
                        ReadPosition = StartIndex + StartMarker.Length;
                        Available = BufferEnd - ReadPosition;
                        ExpectingStart = false;
                        ExpectingEnd = true;
                        continue;
                    }
                }

                if (ExpectingEnd)
                {
                    EndIndex = ByteSearch.IndexOf2(Buffer, EndMarker, ReadPosition, Available);

                    if (EndIndex == -1)
                    {
                        ReadPosition = BufferEnd - EndMarker.Length;
                        Available = BufferEnd - ReadPosition;
                        bWasToEnd = true;
                    }
                    else
                    {
                        // ReadPosition stops at the end marker itself rather than past it, so when
                        // both markers are equal the same bytes are matched as the next start
                        // marker.
                        ReadPosition = EndIndex;
                        Available = BufferEnd - ReadPosition;

                        ExpectingStart = true;
                        ExpectingEnd = false;

                        // With StartIndex 10, both markers 2 bytes long and EndIndex 50: NoBorders
                        // copies 38 bytes from 12, First copies 40 bytes from 10, Last copies 40
                        // bytes from 12, and Both copies 42 bytes from 10.
                        switch (Border)
                        {
                            case IncomingBorder.NoBorders:
                                int lenND = EndIndex - (StartIndex + StartMarker.Length);
                                result = new byte[lenND];
                                System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, result, 0, lenND);
                                break;
                            case IncomingBorder.First:
                                int lenFI = EndIndex - StartIndex;
                                result = new byte[lenFI];
                                System.Buffer.BlockCopy(Buffer, StartIndex, result, 0, lenFI);
                                break;
                            case IncomingBorder.Last:
                                int lenLT = EndIndex + EndMarker.Length - (StartIndex + StartMarker.Length);
                                result = new byte[lenLT];
                                System.Buffer.BlockCopy(Buffer, StartIndex + StartMarker.Length, result, 0, lenLT);
                                break;
                            case IncomingBorder.Both:
                                int lenB = EndIndex + EndMarker.Length - StartIndex;
                                result = new byte[lenB];
                                System.Buffer.BlockCopy(Buffer, StartIndex, result, 0, lenB);
                                break;
                        }

                        // Both indexes are cleared so the next call's refill step treats the
                        // buffer as holding no open frame.
                        StartIndex = EndIndex = -1;
                        break;
                    }
                }

            }

            if (Available <= MinHeaderLength)
            {
                // An open frame whose start is past offset 0 is shifted to the front when less
                // than a read chunk of room is left, so the buffer grows only to hold frame data.
                if (StartIndex > 0 && BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, BufferEnd - StartIndex);
                    BufferEnd -= StartIndex;
                    StartIndex = 0;
                    // After the shift, the search resumes EndMarker.Length bytes before the end if
                    // an end search already missed, otherwise right after the start marker now at
                    // offset 0.
                    if (bWasToEnd)
                    {
                        ReadPosition = BufferEnd - EndMarker.Length;
                    }
                    else
                    {
                        ReadPosition = StartMarker.Length;
                    }

                    Available = BufferEnd - ReadPosition;

                    bWasToEnd = false; // Если до этого режима не было, значит больше и не будет.
                }

                // With no start marker held, only the unread tail from ReadPosition is worth
                // keeping.
                if (StartIndex == -1 && BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, ReadPosition, Buffer, 0, BufferEnd - ReadPosition);
                    BufferEnd -= ReadPosition;
                    ReadPosition = 0;
                    Available = BufferEnd - ReadPosition;
                }


                // A read of zero bytes ends the loop with result still null.
                if (ReadFromStream(ReadChunkSize) <= 0)
                    break;
            }
        }


        return result;
    }

}
