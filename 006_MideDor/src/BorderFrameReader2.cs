using System;
using System.IO;
using MideDor.DevCon.Caldabex.Basic.Parser;
using MideDor.DevCon.Caldabex.Basic;

public class BorderFrameReader2 : 
    BufferedFrameReader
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
        HeaderScanThreshold = System.Math.Max(startBorder.Length, endBorder.Length);
        StartBorder = startBorder;
        EndBorder = endBorder;
        BorderKind = borderKind;
        awaitingStart = true;
        awaitingEnd = false;
        StartIndex = -1;
        EndIndex = -1;
    }

    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        bool endNotFound = false;
        while (ReferenceEquals(frame, null))
        {
            if (Available > HeaderScanThreshold)
            {
                if (awaitingStart)
                {
                    StartIndex = ByteSearch.IndexOf2(FrameBuffer, StartBorder, ReadPosition, Available);
                    if (StartIndex == -1)
                    {
                        ReadPosition = FilledLength - StartBorder.Length;
                        Available = FilledLength - ReadPosition;
                    }
                    else
                    {
                        if (((StartIndex + StartBorder.Length) == FilledLength))
                        {
                            System.Buffer.BlockCopy(FrameBuffer, StartIndex, FrameBuffer, 0, StartBorder.Length);
                            StartIndex = 0;
                            FilledLength = StartBorder.Length;
                        }

                        ReadPosition = StartIndex + StartBorder.Length;
                        Available = FilledLength - ReadPosition;

                        awaitingStart = false;
                        awaitingEnd = true;
                        continue;
                    }
                }

                if (awaitingEnd)
                {
                    EndIndex = ByteSearch.IndexOf2(FrameBuffer, EndBorder, ReadPosition, Available);
                    if (EndIndex == -1)
                    {
                        ReadPosition = FilledLength - EndBorder.Length;
                        Available = FilledLength - ReadPosition;
                        endNotFound = true;
                    }
                    else
                    {
                        ReadPosition = EndIndex;
                        Available = FilledLength - ReadPosition;

                        awaitingStart = true;
                        awaitingEnd = false;

                        int length;
                        IncomingBorder kind = BorderKind;
                        switch (kind)
                        {
                            case IncomingBorder.NoBorders:
                                length = EndIndex - (StartIndex + StartBorder.Length);

                                frame = new byte[length];
                                System.Buffer.BlockCopy(FrameBuffer, StartIndex + StartBorder.Length, frame, 0, length);
                                break;
                            case IncomingBorder.First:
                                length = EndIndex - StartIndex;

                                frame = new byte[length];
                                System.Buffer.BlockCopy(FrameBuffer, StartIndex, frame, 0, length);
                                break;
                            case IncomingBorder.Last:
                                length = EndIndex + EndBorder.Length - (StartIndex + StartBorder.Length);

                                frame = new byte[length];
                                System.Buffer.BlockCopy(FrameBuffer, StartIndex + StartBorder.Length, frame, 0, length);
                                break;
                            case IncomingBorder.Both:
                                length = EndIndex + EndBorder.Length - StartIndex;

                                frame = new byte[length];
                                System.Buffer.BlockCopy(FrameBuffer, StartIndex, frame, 0, length);
                                break;
                        }

                        StartIndex = EndIndex = -1;
                        break;
                    }
                }
            }

            if (Available <= HeaderScanThreshold)
            {
                if (StartIndex > 0 
                    && BufferSize - FilledLength < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(FrameBuffer, StartIndex, FrameBuffer, 0, FilledLength - StartIndex);
                    FilledLength -= StartIndex;
                    StartIndex = 0;
                    if (endNotFound)
                    {
                        ReadPosition = FilledLength - EndBorder.Length;
                    }
                    else
                    {
                        ReadPosition = StartBorder.Length;
                    }

                    Available = FilledLength - ReadPosition;
                    endNotFound = false;
                }

                if (StartIndex == -1 && BufferSize - FilledLength < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, FilledLength - ReadPosition);
                    FilledLength -= ReadPosition;
                    ReadPosition = 0;
                    Available = FilledLength - ReadPosition;
                }

                if (FillBuffer(ReadChunkSize) <= 0) break;
            }
        }

        return frame;
    }
}
