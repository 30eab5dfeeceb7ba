using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class Mpeg4FrameAssembler
{
    public Mpeg4FrameAssembler()
    {
        // The two sizes are passed as they stand to the host's memory manager, which wraps each
        // buffer assembled in BuildFrameData.
        BytesMemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager( 16777216L, 524288 );
        FrameBuffer = new RawFrame[512];
    }

    public delegate void FrameReceivedHandler (RawMPEG4Frame frame);
    protected IBytesMemoryManager BytesMemoryManager;

    public FrameReceivedHandler FrameReceived = null;

    /// <summary>
    /// The three headers laid end to end; null until all three are non-empty, and used both as the
    /// I-frame prefix and as its SpecInitData.
    /// </summary>
    protected byte[] CombinedHeaderData;

    protected RawFrame[] FrameBuffer;

    protected long PreviousTimestamp;
    protected long FrameCount;
    protected long StreamBytesCount;
    protected long GovCounter;

    protected byte[] SequenceHeader = null;
    protected byte[] VisualObjectHeader = null;
    protected byte[] VideoObjectLayerHeader = null;

    protected bool IsWaitingForKeyFrame = true;

    protected List<ByteSearch.ByteSegment> PendingSegments = new List<ByteSearch.ByteSegment>();

    public virtual void Reset()
    {
        IsWaitingForKeyFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        CombinedHeaderData = null;
        PendingSegments.Clear();
    }
    
    private void BuildCombinedHeader()
    {
        CombinedHeaderData = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        System.Buffer.BlockCopy(SequenceHeader, 0, CombinedHeaderData, 0, SequenceHeader.Length);
        System.Buffer.BlockCopy(VisualObjectHeader, 0, CombinedHeaderData, SequenceHeader.Length, VisualObjectHeader.Length);
        System.Buffer.BlockCopy(VideoObjectLayerHeader, 0, CombinedHeaderData, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Sums the optional header and every pending segment to size one array, then copies them in
    /// the same order: a 30-byte header plus segments of 10 and 2000 bytes gives 2040 bytes.
    /// </summary>
    private IReferencedBytes BuildFrameData(bool withHeader)
    {
        int counter = 0;
        if (withHeader)
            counter += CombinedHeaderData.Length;

        foreach (ByteSearch.ByteSegment segment in PendingSegments)
        {
            counter += segment.Length;
        }
        byte[] frameData = null;
        frameData = new byte[counter];

        int offset = 0;
        if (withHeader)
        {
            System.Buffer.BlockCopy(CombinedHeaderData, 0, frameData, offset, CombinedHeaderData.Length);
            offset += CombinedHeaderData.Length;
        }

        foreach(ByteSearch.ByteSegment segment in PendingSegments)
        {
            System.Buffer.BlockCopy(segment.Data, segment.Offset, frameData, offset, segment.Length);
            offset += segment.Length;
        }

        return BytesMemoryManager.CreateReferencedBytesFrom(frameData);
    }

    public void PushData(byte[] b, int c, int e, Guid f, ref long m)
    {
        RawMPEG4Frame frame = ParseFrame(b, c, e, f, ref m);
        if (frame != null)
            FrameReceived(frame);
    }

    protected RawMPEG4Frame ParseFrame(byte[] b, int c, int e, Guid f, ref long m)
    {
        RawMPEG4Frame frame = null;
        // At least four bytes are needed because the unit type is read from the byte after the
        // three-byte start code prefix.
        if (b == null || e < 4 || (b.Length - c) < e) return frame;

        int startCode = b[c + 3];

        if (startCode == 0xB0 ||
            startCode == 0xB5 ||
            (startCode >= 0x20 &&
             startCode <= 0x2F))
        {
            bool isHeaderChanged = false;
            if (startCode == 0xB0)
            {
                // A stored header is replaced and flagged only when the incoming unit differs from
                // it, so repeated identical headers do not rebuild the combined header.
                if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length,
                    b, c, e))
                {
                    SequenceHeader = new byte[e];
                    Array.Copy(b, c, SequenceHeader, 0, e);
                    isHeaderChanged = true;
                }
            }
            else if (startCode == 0xB5)
            {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length,
                    b, c, e))
                {
                    VisualObjectHeader = new byte[e];
                    Array.Copy(b, c, VisualObjectHeader, 0, e);
                    isHeaderChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length,
                    b, c, e))
                {
                    VideoObjectLayerHeader = new byte[e];
                    Array.Copy(b, c, VideoObjectLayerHeader, 0, e);
                    isHeaderChanged = true;
                }
            }

            // Only a change with all three headers present rebuilds the combined data; header
            // units themselves are never queued or emitted.
            if (isHeaderChanged &&
                SequenceHeader != null && SequenceHeader.Length > 0 &&
                VisualObjectHeader != null && VisualObjectHeader.Length > 0 &&
                VideoObjectLayerHeader != null && VideoObjectLayerHeader.Length > 0)
            {
                BuildCombinedHeader();
            }
            return frame; // return null
        }
        // end of header processing
        if(CombinedHeaderData == null)
        {
            return frame; // wait for next header
        }

        // Collecting chunk of data up to VOP MAIN frame
        PendingSegments.Add(new ByteSearch.ByteSegment(b, c, e));

        if (startCode == 0xB6)
        {
            // The unit stays queued and is merged into the next frame.
            if (e < 5) return frame; //missing some of bytes

            int vopByte = b[c + 4];
            // The top two bits after the start code are vop_coding_type: for 0x47, (0x47 & 0xC0)
            // >> 6 = 1, a P frame; 0 is I, 2 is B, 3 goes to default.
            int codingType = (vopByte & 0xC0) >> 6;

            switch (codingType)
            {
                case 1: //P
                    if (!this.IsWaitingForKeyFrame)
                    {
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
                        pFrame.UndecodedRefData = BuildFrameData(false);
                        frame = ValidateGovLength(pFrame);
                    }
                    else
                        PendingSegments.Clear(); //new GOV
                    break;
                case 0: //I
                    RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
                    iFrame.UndecodedRefData = BuildFrameData(true); ;
                    frame = PrepareKeyFrame(iFrame);
                    this.IsWaitingForKeyFrame = false;
                    break;
                case 2: //B
                    PendingSegments.Clear();
                    // Queued data is dropped before throwing so the next call starts a fresh
                    // frame.
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    PendingSegments.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }

            PendingSegments.Clear(); // new GOV, last was VOP_MAIN
        }
        return frame;
    }

    protected RawMPEG4IFrame PrepareKeyFrame(RawMPEG4IFrame b)
    {
        GovCounter = 0L;
        b.SpecInitData = CombinedHeaderData;
        return b;
    }

    protected RawMPEG4PFrame ValidateGovLength(RawMPEG4PFrame b)
    {
        if (++GovCounter > CameraSettings.MaxGovSize)
        {
            PendingSegments.Clear();
            throw new ApplicationException(("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры."));
        }

        return b;
    }
}
