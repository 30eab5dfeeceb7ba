/*
 * Splits a buffered stream into frames that are marked by a start byte pattern and an end byte
 * pattern. GetFrameData loops over two states: it first searches for the start border, then for
 * the end border, each search running from ReadOffset over BytesAvailable bytes. When both borders
 * are found, it copies out the span between them, with or without each border as BorderKind
 * selects. When too few unread bytes remain, it compacts the buffer and calls ReadBytes. The state
 * flags and StartIndex persist between calls, so a frame can span several reads.
 */
using System;
using System.IO;
using MideDor.DevCon.Caldabex.Basic.Parser;
using MideDor.DevCon.Caldabex.Basic;

public class BorderFrameReader2 : 
    FrameBufferReader
{
    protected byte[] StartBorder;

    protected byte[] EndBorder;

    protected IncomingBorder BorderKind;

    protected bool awaitingStart;

    protected bool awaitingEnd;

    protected int StartIndex;

    protected int EndIndex;

    public BorderFrameReader2(Stream stream, byte[] startBorder, byte[] endBorder, IncomingBorder borderKind) :
            base(stream)
    {
        // A search runs only when the unread bytes exceed the longer border. For example, with a
        // 2-byte start border and a 4-byte end border, LastFrameSize is 4 and at least 5 unread
        // bytes are needed.
        LastFrameSize = System.Math.Max(startBorder.Length, endBorder.Length);
        StartBorder = startBorder;
        EndBorder = endBorder;
        BorderKind = borderKind;
        awaitingStart = true;
        awaitingEnd = false;
        StartIndex = -1;
        EndIndex = -1;
    }

    public override byte[] GetFrameData()
    {
        byte[] frame = null;
        bool endNotFound = false;
        while (ReferenceEquals(frame, null))
        {
            if (BytesAvailable > LastFrameSize)
            {
                if (awaitingStart)
                {
                    // A result of -1 is treated as no match.
                    StartIndex = ByteSearch.IndexOf2(Buffer, StartBorder, ReadOffset, BytesAvailable);
                    if (StartIndex == -1)
                    {
                        // Only the last StartBorder.Length bytes are kept unread, so a border
                        // split across two reads can still match. For example, with WriteOffset
                        // 100 and a 2-byte border, ReadOffset becomes 98 and BytesAvailable
                        // becomes 2.
                        ReadOffset = WriteOffset - StartBorder.Length;
                        BytesAvailable = WriteOffset - ReadOffset;
                    }
                    else
                    {
                        // When the start border ends exactly at the write end, it is moved to
                        // offset 0 and everything before it is dropped, which frees the whole
                        // buffer for the frame body.
                        if (((StartIndex + StartBorder.Length) == WriteOffset))
                        {
                            System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, StartBorder.Length);
                            StartIndex = 0;
                            WriteOffset = StartBorder.Length;
                        }

                        ReadOffset = StartIndex + StartBorder.Length;
                        BytesAvailable = WriteOffset - ReadOffset;

                        awaitingStart = false;
                        awaitingEnd = true;
                        // Re-entering the loop re-checks that more than LastFrameSize bytes follow
                        // the start border before the end search runs.
                        continue;
                    }
                }

                if (awaitingEnd)
                {
                    EndIndex = ByteSearch.IndexOf2(Buffer, EndBorder, ReadOffset, BytesAvailable);
                    if (EndIndex == -1)
                    {
                        ReadOffset = WriteOffset - EndBorder.Length;
                        BytesAvailable = WriteOffset - ReadOffset;
                        // This tells the compaction step below to put ReadOffset back at the tail
                        // of the shifted data, not right after the start border.
                        endNotFound = true;
                    }
                    else
                    {
                        // The next start search begins at the end border itself, so those bytes
                        // are scanned again as a possible start border.
                        ReadOffset = EndIndex;
                        BytesAvailable = WriteOffset - ReadOffset;

                        awaitingStart = true;
                        awaitingEnd = false;

                        int length;
                        IncomingBorder kind = BorderKind;
                        // Worked example with StartIndex 10, EndIndex 30 and 2-byte borders:
                        // NoBorders copies 18 bytes from 12, First copies 20 from 10, Last copies
                        // 20 from 12 including the end border, and Both copies 22 from 10.
                        switch (kind)
                        {
                            case IncomingBorder.NoBorders:
                                length = EndIndex - (StartIndex + StartBorder.Length);

                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, StartIndex + StartBorder.Length, frame, 0, length);
                                break;
                            case IncomingBorder.First:
                                length = EndIndex - StartIndex;

                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, StartIndex, frame, 0, length);
                                break;
                            case IncomingBorder.Last:
                                length = EndIndex + EndBorder.Length - (StartIndex + StartBorder.Length);

                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, StartIndex + StartBorder.Length, frame, 0, length);
                                break;
                            case IncomingBorder.Both:
                                length = EndIndex + EndBorder.Length - StartIndex;

                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, StartIndex, frame, 0, length);
                                break;
                        }

                        // With StartIndex reset to -1, the later compaction treats the buffer as
                        // having no frame in progress.
                        StartIndex = EndIndex = -1;
                        // This leaves the while loop with the finished frame.
                        break;
                    }
                }
            }

            if (BytesAvailable <= LastFrameSize)
            {
                // A frame has started but is not yet complete. When free space falls below
                // MaxGrowthChunk, the partial frame is shifted to offset 0 so it keeps its bytes
                // while the space ahead is reclaimed.
                if (StartIndex > 0 
                    && BufferCapacity - WriteOffset < MaxGrowthChunk)
                {
                    System.Buffer.BlockCopy(Buffer, StartIndex, Buffer, 0, WriteOffset - StartIndex);
                    WriteOffset -= StartIndex;
                    StartIndex = 0;
                    if (endNotFound)
                    {
                        ReadOffset = WriteOffset - EndBorder.Length;
                    }
                    else
                    {
                        // The end search then restarts right after the start border, which now
                        // lies at offset 0.
                        ReadOffset = StartBorder.Length;
                    }

                    BytesAvailable = WriteOffset - ReadOffset;
                    endNotFound = false;
                }

                // No frame is in progress, so only the unread bytes from ReadOffset onward are
                // shifted to the front.
                if (StartIndex == -1 && BufferCapacity - WriteOffset < MaxGrowthChunk)
                {
                    System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, WriteOffset - ReadOffset);
                    WriteOffset -= ReadOffset;
                    ReadOffset = 0;
                    BytesAvailable = WriteOffset - ReadOffset;
                }

                // When ReadBytes returns zero or less, the loop ends and GetFrameData returns
                // null.
                if (ReadBytes(MaxGrowthChunk) <= 0) break;
            }
        }

        return frame;
    }
}
