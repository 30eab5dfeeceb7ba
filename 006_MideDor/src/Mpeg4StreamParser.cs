/*
 * Turns a stream of MPEG-4 Part 2 start-code units into raw video frames, one unit per ProcessData
 * call with its start-code value at offset + 3. Sequence, object and layer headers are cached, and
 * the three are joined into SpecInitData once all of them are present. Other units wait in
 * PendingPackets until a VOP start code arrives. An I-VOP then becomes an I-frame that carries the
 * header block, and later P-VOPs become P-frames. Frames go out through FrameReceived, and Reset
 * forces new headers and a new key frame.
 */
using System;

public class Mpeg4StreamParser
{
    protected Gardalor.IBytesMemoryManager MemoryManager;
    public FrameReceivedHandler FrameReceived;
    /// <summary>
    /// Holds the three headers in sequence, object, layer order. It stays null until all three have
    /// arrived, and while it is null every non-header unit is dropped.
    /// </summary>
    protected byte[] SpecInitData;
    protected Gardalor.Frames.RawFrame[] RawFrames;
    protected long FrameTimeBase;
    protected long TimestampOffset;
    protected long LastTimestamp;
    protected long GopFrameCount;
    protected byte[] VisualSequenceHeader;
    protected byte[] VisualObjectHeader;
    protected byte[] VideoObjectLayerHeader;
    /// <summary>
    /// Stays true until the first I-VOP, so P-VOPs that arrive before any key frame are discarded.
    /// </summary>
    protected bool WaitingForKeyFrame = true;
    /// <summary>
    /// Holds the units since the last VOP start code. At the next VOP they become one frame's
    /// payload, and the list is cleared after each VOP.
    /// </summary>
    protected System.Collections.Generic.List<ByteSearch.ByteSegment> PendingPackets = new System.Collections.Generic.List<ByteSearch.ByteSegment>();

    public Mpeg4StreamParser()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        RawFrames = new Gardalor.Frames.RawFrame[512];
    }

    /// <summary>
    /// Drops the cached headers and the queued units, so no frame is emitted until all three
    /// headers and then an I-VOP arrive again. GopFrameCount is left as it is.
    /// </summary>
    public virtual void Reset()
    {
        WaitingForKeyFrame = true;
        VisualSequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        SpecInitData = null;
        PendingPackets.Clear();
    }

    /// <summary>
    /// All three headers must be non-null. For example, lengths 20, 9 and 18 give a 47-byte block
    /// with the object header at 20 and the layer header at 29.
    /// </summary>
    private void BuildSpecInitData()
    {
        SpecInitData = new Byte[VisualSequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(VisualSequenceHeader, 0, SpecInitData, 0, VisualSequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitData, VisualSequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, SpecInitData, VisualSequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Makes two passes over the list. The first sums the optional SpecInitData length and each
    /// segment's _3Bm9LWcckCNLB2SRyyIqGo8Twxc count. The second copies the bytes in order. For
    /// example, a 30-byte header block plus segments of 100 and 1400 bytes gives 1530 bytes, with
    /// the segments at 30 and 130.
    /// </summary>
    private Gardalor.IReferencedBytes CollectFrameData(bool withSpecInitData)
    {
        Int32 size = 0;
        if (withSpecInitData)
        {
            size += SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in PendingPackets)
        {
            size += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }
        Byte[] data = null;
        data = new Byte[size];
        int position = 0;
        if (withSpecInitData)
        {
            Buffer.BlockCopy(SpecInitData, 0, data, position, SpecInitData.Length);
            position += SpecInitData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in PendingPackets)
        {
            Buffer.BlockCopy(segment._YZUBn4S0DM4OZ6wkyQml7DAkbDd, segment._e4cH66Dq9j5XKIJ3eUu5vDotU5g, data, position, segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
            position += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }
        return MemoryManager.CreateReferencedBytesFrom(data);
    }

    /// <summary>
    /// FrameReceived is raised only when ParseFrame returns a frame. Header-only, queued or dropped
    /// units raise nothing, and the exceptions for B or S VOPs and oversized GOVs reach the caller.
    /// </summary>
    public void ProcessData(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
    {
        Gardalor.Frames.Video.RawMPEG4Frame frame = ParseFrame(data, offset, length, sourceId, ref timestamp);
        if (frame != null)
        {
            FrameReceived(frame);
        }
    }

    protected Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
    {
        Gardalor.Frames.Video.RawMPEG4Frame frame = null;
        // A unit shorter than 4 bytes has no start-code value to read, and a length that runs past
        // the array end is rejected before any indexing.
        if (data == null || length < 4 || (data.Length - offset) < length)
        {
            return frame;
        }

        int startCode = data[offset + 3];
        // 176 and 181 are the sequence and visual-object start codes, and 32 to 47 are the
        // video-object-layer codes. These units only update cached state and never produce a
        // frame.
        if ((startCode == 176) || (startCode == 181) || (startCode >= 32 && startCode <= 47))
        {
            bool headerChanged = false;
            if (startCode == 176)
            {
                // The header is replaced, and headerChanged is set, only when RangeEquals reports
                // a difference from the cached copy. The cached length passed is 0 while nothing
                // is cached, so a repeated identical header does not rebuild SpecInitData.
                if (!ByteSearch.RangeEquals(VisualSequenceHeader, 0, VisualSequenceHeader == null ? 0 : VisualSequenceHeader.Length, data, offset, length))
                {
                    VisualSequenceHeader = new Byte[length];
                    Array.Copy(data, offset, VisualSequenceHeader, 0, length);
                    headerChanged = true;
                }
            }
            else if (startCode == 181)
            {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, offset, length))
                {
                    VisualObjectHeader = new Byte[length];
                    Array.Copy(data, offset, VisualObjectHeader, 0, length);
                    headerChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, data, offset, length))
                {
                    VideoObjectLayerHeader = new Byte[length];
                    Array.Copy(data, offset, VideoObjectLayerHeader, 0, length);
                    headerChanged = true;
                }
            }

            // The block is rebuilt only after a change and only once all three headers exist and
            // are non-empty.
            if (headerChanged && VisualSequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null && VisualSequenceHeader.Length > 0 && VisualObjectHeader.Length > 0 && VideoObjectLayerHeader.Length > 0)
            {
                BuildSpecInitData();
            }
            return frame;
        }

        // Units before a complete header set are discarded, not queued.
        if (SpecInitData == null)
        {
            return frame;
        }

        // The unit is queued before its type is examined, so a VOP unit is itself the last part of
        // its frame's payload.
        PendingPackets.Add(new ByteSearch.ByteSegment(data, offset, length));
        // 182 is the VOP start code, and only this unit ends a frame. All other units simply
        // accumulate.
        if (startCode == 182)
        {
            if (length < 5)
            {
                return frame;
            }

            // The top two bits of the byte after the start code give the coding type, from 0 to 3.
            // For example, 0x40 (64) shifted right by 6 gives 1, a P-VOP.
            int codingType = (data[offset + 4] >> 6);
            switch (codingType)
            {
                case 0:
                    {
                        var iFrame = new Gardalor.Frames.Video.RawMPEG4IFrame();
                        // The I-frame payload starts with the header block so it can be decoded
                        // alone. PrepareIFrame also restarts the GOP count.
                        iFrame.UndecodedRefData = CollectFrameData(true);
                        frame = PrepareIFrame(iFrame);
                        WaitingForKeyFrame = false;
                        break;
                    }

                case 1:
                    {
                        // The queue is cleared on both branches, so P-VOP data never leaks into
                        // the next frame.
                        if (!WaitingForKeyFrame)
                        {
                            var pFrame = new Gardalor.Frames.Video.RawMPEG4PFrame();
                            pFrame.UndecodedRefData = CollectFrameData(false);
                            PendingPackets.Clear();
                            frame = PreparePFrame(pFrame);
                        }
                        else
                        {
                            PendingPackets.Clear();
                        }

                        break;
                    }

                // B-VOPs and anything else (type 3) clear the queue and then throw, so one bad
                // unit leaves no partial data behind.
                case 2:
                    {
                        PendingPackets.Clear();
                        throw new System.Exception("Неверный тип КАДРА : тип кадра = B");
                    }

                default:
                    {
                        PendingPackets.Clear();
                        throw new System.Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                    }
            }

            // This line clears the queue for the I-frame path. The P path has already cleared it.
            PendingPackets.Clear();
        }
        return frame;
    }

    protected Gardalor.Frames.Video.RawMPEG4IFrame PrepareIFrame(Gardalor.Frames.Video.RawMPEG4IFrame frame)
    {
        GopFrameCount = 0;
        frame.SpecInitData = SpecInitData;
        return frame;
    }

    /// <summary>
    /// Counts P-frames since the last I-frame, incrementing before the check. With a MaxGovSize of
    /// 30, the 30th P-frame passes and the 31st throws.
    /// </summary>
    protected Gardalor.Frames.Video.RawMPEG4PFrame PreparePFrame(Gardalor.Frames.Video.RawMPEG4PFrame frame)
    {
        if ((GopFrameCount = (GopFrameCount + 1)) > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException(String.Concat("Слишком большой размер GOV (более ", CameraSettings.MaxGovSize, "), уменьшите размер GOV в настройке камеры."));
        }
        return frame;
    }

    public delegate void FrameReceivedHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);
}
