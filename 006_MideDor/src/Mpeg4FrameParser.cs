using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Utils.Network;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

public class Mpeg4FrameParser
{
    protected IBytesMemoryManager MemoryManager;
    public delegate void FrameHandler(RawMPEG4Frame frame);
    /// <summary>
    /// ProcessData invokes this directly for every built frame, so it must be assigned before data
    /// is fed in.
    /// </summary>
    public FrameHandler FrameReceived;
    protected byte[] CombinedSpecData;
    protected RawFrame[] FrameBuffer;
    protected long StreamOffset;
    protected long AuxValue1;
    protected long AuxValue2;
    protected long GopFrameCount;
    protected byte[] SequenceHeader;
    protected byte[] VisualObjectHeader;
    protected byte[] VideoObjectLayerHeader;
    protected bool AwaitingKeyFrame = true; 
    protected List<ByteSearch.ByteSegment> PendingSegments = new List<ByteSearch.ByteSegment>();

    public Mpeg4FrameParser()
    {
        this.MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(16777216L, 524288);
        FrameBuffer = new RawFrame[512];
    }

    public virtual void Reset()
    {
        AwaitingKeyFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        CombinedSpecData = null;
        PendingSegments.Clear();
    }

    /// <summary>
    /// Concatenates the headers in sequence, visual object, video object layer order; lengths 5, 9
    /// and 18 give 32 bytes, with the layer header at offset 14.
    /// </summary>
    private void BuildSpecData()
    {
        CombinedSpecData = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, CombinedSpecData, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, CombinedSpecData, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, CombinedSpecData, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Sizes the buffer in a first pass so that one array holds the optional spec data followed by
    /// every pending segment in arrival order.
    /// </summary>
    private IReferencedBytes BuildFrameData(bool withSpecData)
    {
        Int32 num = 0;
        if (withSpecData)
        {
            num += CombinedSpecData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in this.PendingSegments) { num += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc; }
        byte[] bytes = null;
        bytes = new byte[num];
        Int32 start = 0;
        if (withSpecData)
        {
            Buffer.BlockCopy(CombinedSpecData, 0, bytes, start, CombinedSpecData.Length);
            start += CombinedSpecData.Length;
        }
        foreach (ByteSearch.ByteSegment segment in this.PendingSegments)
        {
            Buffer.BlockCopy(segment._YZUBn4S0DM4OZ6wkyQml7DAkbDd, segment._e4cH66Dq9j5XKIJ3eUu5vDotU5g, bytes, start, segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
            start += segment._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }
        return this.MemoryManager.CreateReferencedBytesFrom(bytes);
    }

    public void ProcessData(byte[] data, Int32 offset, Int32 length, Guid streamId, ref long timestamp)
    {
        RawMPEG4Frame frame = ParseFrame(data, offset, length, streamId, ref timestamp);
        if (frame != null)
        {
            FrameReceived(frame);
        }
    }

    /// <summary>
    /// The start code is read from the fourth byte, after the three-byte start-code prefix; null
    /// input, fewer than four bytes, or a range past the array end yield null.
    /// </summary>
    protected RawMPEG4Frame ParseFrame(byte[] data, Int32 offset, Int32 length, Guid streamId, ref long timestamp)
    {
        RawMPEG4Frame frame = null;
        if ((data == null) || (length < 4) || (data.Length - offset < length))
        {
            return frame;
        }
        Byte code = data[offset + 3];
        switch (code)
        {
            // 0xB0 is the visual object sequence start, 0xB5 the visual object start and 0x20–0x2F
            // the video object layer starts; these header units never yield a frame.
            case 176:
            case 181:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
                // A header is copied and marked changed only when its bytes differ from the cached
                // one, so an identical repeated header causes no rebuild.
                Boolean changed = false;
                if (code == 176)
                {
                    if (!ByteSearch.RangeEquals(SequenceHeader, 0, (SequenceHeader == null ? 0 : SequenceHeader.Length), data, offset, length))
                    {
                        SequenceHeader = new byte[length];
                        Array.Copy(data, offset, SequenceHeader, 0, length);
                        changed = true;
                    }
                }
                else if (code == 181)
                {
                    if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, (VisualObjectHeader == null ? 0 : VisualObjectHeader.Length), data, offset, length))
                    {
                        VisualObjectHeader = new byte[length];
                        Array.Copy(data, offset, VisualObjectHeader, 0, length);
                        changed = true;
                    }
                }
                else
                {
                    if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, (VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length), data, offset, length))
                    {
                        VideoObjectLayerHeader = new byte[length];
                        Array.Copy(data, offset, VideoObjectLayerHeader, 0, length);
                        changed = true;
                    }
                }
                if (changed)
                {
                    // Spec data is rebuilt only once all three headers are present and non-empty;
                    // until then CombinedSpecData stays null.
                    if ((SequenceHeader != null) && (VisualObjectHeader != null) && (VideoObjectLayerHeader != null) && (SequenceHeader.Length != 0) && (VisualObjectHeader.Length != 0) && (VideoObjectLayerHeader.Length != 0))
                    {
                        BuildSpecData();
                    }
                }
                return frame;
        }
        // Without spec data, every non-header unit is dropped, so frames start only after a full
        // header set.
        if (CombinedSpecData == null)
        {
            return frame;
        }
        // Every other unit, such as user data or the VOP itself, is queued and becomes part of the
        // next frame.
        this.PendingSegments.Add(new ByteSearch.ByteSegment(data, offset, length));
        if (code == 182)
        {
            // A VOP unit too short to carry its coding type stays queued and is merged into the
            // next frame built.
            if (length < 5)
            {
                return frame;
            }
            Int32 frameType = data[offset + 4] >> 6;
            switch (frameType)
            {
                case 1:
                    if (!AwaitingKeyFrame)
                    {
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
                        pFrame.UndecodedRefData = this.BuildFrameData(false);
                        this.PendingSegments.Clear();
                        frame = this.CheckGovLimit(pFrame);
                    }
                    else
                    {
                        this.PendingSegments.Clear();
                    }
                    break;
                case 0:
                    RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
                    iFrame.UndecodedRefData = this.BuildFrameData(true);
                    frame = this.PrepareIFrame(iFrame);
                    AwaitingKeyFrame = false;
                    break;
                // B (2) and S (3) frames are rejected with an exception after the queue is
                // emptied, so a later call starts clean.
                case 2:
                    this.PendingSegments.Clear();
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    this.PendingSegments.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }
            this.PendingSegments.Clear();
        }
        return frame;
    }

    protected RawMPEG4IFrame PrepareIFrame(RawMPEG4IFrame frame)
    {
        this.GopFrameCount = 0;
        frame.SpecInitData = this.CombinedSpecData;
        return frame;
    }

    protected RawMPEG4PFrame CheckGovLimit(RawMPEG4PFrame frame)
    {
        if (++this.GopFrameCount > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }

}
