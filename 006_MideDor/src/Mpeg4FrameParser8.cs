/*
 * Assembles MPEG-4 Part 2 video frames from start-code units passed to ParseChunk one at a time.
 * Header units (visual object sequence, visual object and video object layer) are cached, and once
 * all three are known they are joined into SpecInitBytes. Until then, every other unit is dropped.
 * After that, units collect in PendingChunks until a VOP start code arrives, and its coding type
 * decides whether the collected bytes become an I-frame (prefixed with SpecInitBytes) or a
 * P-frame. P-frames are discarded until the first I-frame, and GovFrameCount limits how many
 * P-frames may follow one I-frame.
 */
using System;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.FrameStreamingPlugins;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Threading;
using System.Collections.Generic;

public class Mpeg4FrameParser8
{
    protected IBytesMemoryManager MemoryManager;

    public FrameHandler FrameReceived;
    protected byte[] SpecInitBytes;
    protected RawFrame[] FrameBuffer;
    protected long BaseTimestamp;
    protected long LastTimestamp;
    protected long TimestampShift;
    protected long GovFrameCount;
    protected byte[] SequenceHeader;
    protected byte[] VisualObjectHeader;
    protected byte[] VideoObjectHeader;
    /// <summary>
    /// True from construction and after Reset. The first I-frame clears it, so P-frames arriving
    /// before any I-frame are discarded.
    /// </summary>
    protected bool AwaitingIFrame = true;
    protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>();

    public Mpeg4FrameParser8()
    {
        // 0x10*1024*1024 is 16 MiB and 512*1024 is 512 KiB. CollectPendingBytes wraps each
        // assembled frame through this manager.
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(0x10*1024*1024, 512*1024);
        FrameBuffer = new Gardalor.Frames.RawFrame[512];
    }

    /// <summary>
    /// Clears the headers and pending units, so no frame is emitted until all three headers arrive
    /// again. The next emitted frame is then an I-frame. GovFrameCount is left as is until that
    /// I-frame resets it.
    /// </summary>
    public virtual void Reset()
    {
        AwaitingIFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectHeader = null;
        SpecInitBytes = null;
        PendingChunks.Clear();
    }

    /// <summary>
    /// Order is sequence header, then visual object header, then video object header. For example,
    /// lengths 6, 9 and 18 give a 33-byte array with the second header at offset 6 and the third at
    /// offset 15.
    /// </summary>
    void BuildSpecInitBytes()
    {
        SpecInitBytes = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, SpecInitBytes, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitBytes, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectHeader, 0, SpecInitBytes, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectHeader.Length);
    }

    /// <summary>
    /// Sums the lengths first so one exact-size array is allocated. It then copies SpecInitBytes
    /// (only when withSpecInit is true, as for I-frames) followed by every pending unit in arrival
    /// order.
    /// </summary>
    IReferencedBytes CollectPendingBytes(bool withSpecInit)
    {
        int length = 0;
        if (withSpecInit) length += SpecInitBytes.Length;
        foreach (ByteSearch.ByteSegment chunk in PendingChunks)
        {
            length += chunk.Length;
        }

        byte[] data = null;
        data = new byte[length];

        int offset = 0;
        if (withSpecInit)
        {
            Buffer.BlockCopy(SpecInitBytes, 0, data, offset, SpecInitBytes.Length);
            offset += SpecInitBytes.Length;
        }
        foreach (ByteSearch.ByteSegment chunk in PendingChunks)
        {
            Buffer.BlockCopy(chunk.Data, chunk.Offset, data, offset, chunk.Length);
            offset += chunk.Length;
        }

        return MemoryManager.CreateReferencedBytesFrom(data);
    }

    /// <summary>
    /// b holds one unit at offset c with length e, beginning with its 00 00 01 start code.
    /// FrameReceived is invoked without a null check, so it must be assigned before any call that
    /// completes a frame.
    /// </summary>
    public void ParseChunk(byte[] b, int c, int e, Guid f, ref long m)
    {
        RawMPEG4Frame frame = ParseFrame(b, c, e, f, ref m);
        if (frame != null)
        {
            FrameReceived(frame);
        }
    }

    protected RawMPEG4Frame ParseFrame(byte[] b, int c, int e, Guid f, ref long m)
    {
        RawMPEG4Frame frame = null;
        // A unit is ignored unless it has at least the four start-code bytes and its range fits
        // inside b.
        if (b == null || e < 4 || b.Length - c < e) return frame;

        int startCode = b[c + 3];
        // 176 (0xB0), 181 (0xB5) and 32–47 (0x20–0x2F) are the MPEG-4 visual object sequence,
        // visual object and video object layer start codes.
        bool isHeader = startCode == 176 || startCode == 181 || (startCode >= 32 && startCode <= 47);

        if (isHeader)
        {
            bool headerChanged = false;
            if (startCode == 176)
            {
                // Comparing against the cached copy keeps a repeated identical header from
                // rebuilding SpecInitBytes. A null cache is compared with length zero.
                if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, b, c, e))
                {
                    SequenceHeader = new byte[e];
                    Array.Copy(b, c, SequenceHeader, 0, e);
                    headerChanged = true;
                }
            }
            else if (startCode == 181)
            {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, b, c, e))
                {
                    VisualObjectHeader = new byte[e];
                    Array.Copy(b, c, VisualObjectHeader, 0, e);
                    headerChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(VideoObjectHeader, 0, VideoObjectHeader == null ? 0 : VideoObjectHeader.Length, b, c, e))
                {
                    VideoObjectHeader = new byte[e];
                    Array.Copy(b, c, VideoObjectHeader, 0, e);
                    headerChanged = true;
                }
            }
            // Rebuilds only when all three headers exist and are non-empty, so a changed video
            // object header alone refreshes SpecInitBytes once the other two are known.
            if (headerChanged && SequenceHeader != null && VisualObjectHeader != null && VideoObjectHeader != null
                && SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectHeader.Length != 0)
            {
                BuildSpecInitBytes();
            }

            return frame;
        }

        // Non-header units that arrive before SpecInitBytes exists are dropped, not queued.
        if (SpecInitBytes == null) return frame;

        PendingChunks.Add(new ByteSearch.ByteSegment(b, c, e));
        // 182 (0xB6) is the VOP start code, and only it completes a frame. Any other unit waits in
        // PendingChunks until a VOP arrives.
        if (startCode == 182)
        {
            // A VOP unit too short to hold its coding-type byte returns no frame and remains in
            // PendingChunks.
            if (e < 5) return frame; 

            // The top two bits of the byte after the start code give the VOP coding type: 0 is I,
            // 1 is P, 2 is B and 3 is S. For example, 0x47 gives (0x47 & 0xC0) >> 6 = 1, a
            // P-frame.
            int codingType = (b[c + 4] & 0xc0) >> 6;
            switch (codingType)
            {
                case 1:
                    if (!AwaitingIFrame)
                    {
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
                        pFrame.UndecodedRefData = CollectPendingBytes(false);
                        frame = RegisterPFrame(pFrame);
                    }
                    else PendingChunks.Clear();

                    break;

                case 0:
                    RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
                    // I-frame data starts with the three headers and is followed by the pending
                    // units. RegisterIFrame also stores the headers in SpecInitData.
                    iFrame.UndecodedRefData = CollectPendingBytes(true);
                    frame = RegisterIFrame(iFrame);

                    AwaitingIFrame = false;
                    break;

                case 2:
                    PendingChunks.Clear();
                    // B and S frames are rejected. Pending units are cleared before throwing so
                    // the next frame does not inherit them.
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");

                default:
                    PendingChunks.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }

            PendingChunks.Clear();
        }
        return frame;
    }

    protected RawMPEG4IFrame RegisterIFrame(RawMPEG4IFrame b)
    {
        // Each I-frame starts a new GOV count.
        GovFrameCount = 0;

        b.SpecInitData = SpecInitBytes; 
        return b;
    }

    protected RawMPEG4PFrame RegisterPFrame(RawMPEG4PFrame b)
    {
        // With MaxGovSize 30, the 30th P-frame after an I-frame passes and the 31st throws. The
        // count stays above the limit, so every later P-frame also throws until the next I-frame
        // resets it.
        if (++GovFrameCount > (long)CameraSettings.MaxGovSize)
        {
            PendingChunks.Clear();
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return b;
    }

    public delegate void FrameHandler(RawMPEG4Frame frame);
}
