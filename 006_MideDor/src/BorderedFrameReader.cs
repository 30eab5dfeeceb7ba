/*
 * Extracts frames from a byte stream in which each frame sits between a fixed leading and a fixed
 * trailing byte sequence. ReadFrame alternates between two states: it searches the buffered data
 * for the leading border, then for the trailing border. Whenever too few unscanned bytes remain,
 * it reads another chunk through the base reader. When both borders are found, it copies out the
 * bytes between them, with or without each border as IncomingBorder selects, and the next scan
 * starts at the trailing border. Buffer, FrameStart, AvailableBytes and BufferLength are shared
 * with BufferedFrameReader4, whose FillBuffer appends data and grows the buffer.
 */
using System;
using System.IO;
using MideDor.DevCon.Trendnet.Basic.Parser;

public class BorderedFrameReader : BufferedFrameReader4
{
    protected byte[] LeadingBorder;
    protected byte[] TrailingBorder;
    /// <summary>
    /// Selects which of the two borders are kept in the returned frame.
    /// </summary>
    protected IncomingBorder BorderType;
    protected bool ExpectingLeadingBorder;
    protected bool ExpectingTrailingBorder;
    /// <summary>
    /// Position in Buffer of the current frame's leading border, or -1 when none is located. It is
    /// kept across reads so that compaction can move the partial frame to the buffer start intact.
    /// </summary>
    protected int LeadingBorderIndex;
    protected int TrailingBorderIndex;

    public BorderedFrameReader(Stream stream, byte[] leadingBorder, byte[] trailingBorder, IncomingBorder borderType) : base(stream)
    {
        // A search runs only when more unscanned bytes than the longer border are present; with
        // fewer, the loop reads more data first.
        MinHeaderScanLength = Math.Max(leadingBorder.Length, trailingBorder.Length);
        LeadingBorder = leadingBorder;
        TrailingBorder = trailingBorder;
        BorderType = borderType;
        ExpectingLeadingBorder = true;
        ExpectingTrailingBorder = false;
        LeadingBorderIndex = -1;
        TrailingBorderIndex = -1;
    }

    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        bool trailingPending = false;
        while (frame == null)
        {
            if (AvailableBytes > MinHeaderScanLength)
            {
                if (ExpectingLeadingBorder)
                {
                    LeadingBorderIndex = ByteSearch.IndexOf(Buffer, LeadingBorder, FrameStart, AvailableBytes);
                    if (LeadingBorderIndex == -1)
                    {
                        // No leading border was found, so only the last border-length bytes are
                        // kept, since a border split across two reads may begin there.
                        // AvailableBytes then equals the border length, which forces a read.
                        FrameStart = BufferLength - LeadingBorder.Length;
                        AvailableBytes = BufferLength - FrameStart;
                    }
                    else
                    {
                        if (LeadingBorderIndex + LeadingBorder.Length == BufferLength)
                        {
                            System.Buffer.BlockCopy(Buffer, LeadingBorderIndex, Buffer, 0, LeadingBorder.Length);
                            LeadingBorderIndex = 0;
                            BufferLength = LeadingBorder.Length;
                        }
                        FrameStart = LeadingBorderIndex + LeadingBorder.Length;
                        AvailableBytes = BufferLength - FrameStart;
                        ExpectingLeadingBorder = false;
                        ExpectingTrailingBorder = true;
                        continue;
                    }
                }
                if (ExpectingTrailingBorder)
                {
                    TrailingBorderIndex = ByteSearch.IndexOf(Buffer, TrailingBorder, FrameStart, AvailableBytes);
                    if (TrailingBorderIndex == -1)
                    {
                        // Same overlap rule as for the leading border; trailingPending lets
                        // compaction below resume the search near the tail instead of rescanning
                        // the body.
                        FrameStart = BufferLength - TrailingBorder.Length;
                        AvailableBytes = BufferLength - FrameStart;
                        trailingPending = true;
                    }
                    else
                    {
                        // The next leading-border search starts at the trailing border itself, so
                        // a sequence that serves as both trailer and next leader is not skipped.
                        FrameStart = TrailingBorderIndex;
                        AvailableBytes = BufferLength - FrameStart;
                        ExpectingLeadingBorder = true;
                        ExpectingTrailingBorder = false;
                        int length;
                        IncomingBorder borderType = BorderType;
                        // Example with the leading border at 10 (length 4) and the trailing border
                        // at 50 (length 2): NoBorders copies 36 bytes from 14, First copies 40
                        // from 10, Last copies 38 from 14, and Both copies 42 from 10.
                        switch (borderType)
                        {
                            case IncomingBorder.NoBorders:
                                length = TrailingBorderIndex - (LeadingBorderIndex + LeadingBorder.Length);
                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, LeadingBorderIndex + LeadingBorder.Length, frame, 0, length);
                                break;
                            case IncomingBorder.First:
                                length = TrailingBorderIndex - LeadingBorderIndex;
                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, LeadingBorderIndex, frame, 0, length);
                                break;
                            case IncomingBorder.Last:
                                length = TrailingBorderIndex + TrailingBorder.Length - (LeadingBorderIndex + LeadingBorder.Length);
                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, LeadingBorderIndex + LeadingBorder.Length, frame, 0, length);
                                break;
                            case IncomingBorder.Both:
                                length = TrailingBorderIndex + TrailingBorder.Length - LeadingBorderIndex;
                                frame = new byte[length];
                                System.Buffer.BlockCopy(Buffer, LeadingBorderIndex, frame, 0, length);
                                break;
                        }
                        LeadingBorderIndex = TrailingBorderIndex = -1;
                        // Leaves the while loop with the frame; the bytes from FrameStart on stay
                        // buffered for the next call.
                        break;
                    }
                }
            }
            if (AvailableBytes <= MinHeaderScanLength)
            {
                // When a frame is in progress and less than a chunk of space is free, the bytes
                // from the leading border onward are moved to the buffer start, keeping the
                // partial frame while freeing room.
                if (LeadingBorderIndex > 0 && BufferCapacity - BufferLength < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, LeadingBorderIndex, Buffer, 0, BufferLength - LeadingBorderIndex);
                    BufferLength -= LeadingBorderIndex;
                    LeadingBorderIndex = 0;
                    // The trailing search resumes near the new tail if the body was already
                    // scanned; otherwise it restarts right after the leading border.
                    if (trailingPending)
                    {
                        FrameStart = BufferLength - TrailingBorder.Length;
                    }
                    else
                    {
                        FrameStart = LeadingBorder.Length;
                    }
                    AvailableBytes = BufferLength - FrameStart;
                    trailingPending = false;
                }
                // With no frame in progress, everything before FrameStart is discarded.
                if (LeadingBorderIndex == -1 && BufferCapacity - BufferLength < ReadChunkSize)
                {
                    System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, BufferLength - FrameStart);
                    BufferLength -= FrameStart;
                    FrameStart = 0;
                    AvailableBytes = BufferLength - FrameStart;
                }
                // FillBuffer grows the buffer if it is still short of a chunk; zero bytes read
                // means end of stream, and ReadFrame then returns null.
                if (FillBuffer(ReadChunkSize) <= 0)
                {
                    break;
                }
            }
        }
        return frame;
    }
}
