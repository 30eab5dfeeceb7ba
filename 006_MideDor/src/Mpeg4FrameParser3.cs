using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Ids;
using Gardalor.Frames.Video;

public class Mpeg4FrameParser3
{
    public delegate void FrameReceivedHandler(RawMPEG4Frame frame);

    protected IBytesMemoryManager MemoryManager;
    public FrameReceivedHandler FrameReceived;
    protected byte[] SpecInitBytes;
    protected RawFrame[] FrameBuffer;
    protected long ReservedLongA;
    protected long gopLength;
    protected long fullStrobeRowNumber;
    protected long GovFrameCount;
    protected byte[] SequenceHeader;
    protected byte[] VisualObjectHeader;
    protected byte[] VideoObjectLayerHeader;
    protected bool WaitingForIFrame = true;
    /// <summary>
    /// Units received since the last VOP, joined in arrival order into the next frame's data.
    /// </summary>
    protected List<ByteSearch.ByteSegment> PendingSegments = new List<ByteSearch.ByteSegment>();

    public Mpeg4FrameParser3()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(0x1000000L, 0x80000);
        FrameBuffer = new RawFrame[512];
    }

    public virtual void Reset()
    {
        WaitingForIFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        SpecInitBytes = null;
        PendingSegments.Clear();
    }

    /// <summary>
    /// Joins the three cached headers in sequence, visual object, layer order; e.g. 5-, 10- and
    /// 20-byte headers give a 35-byte block with the visual object header at offset 5 and the layer
    /// header at 15. Called only when all three are non-null and non-empty.
    /// </summary>
    private void MakeSpecHeaders()
    {
        SpecInitBytes = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, SpecInitBytes, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitBytes, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, SpecInitBytes, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Sizes the output in a first pass and copies in a second, so the result is exactly the
    /// optional header block followed by every pending segment in order; with withSpecInit set,
    /// SpecInitBytes must not be null.
    /// </summary>
    private IReferencedBytes GetHeader(bool withSpecInit)
    {
        int length = 0;
        if (withSpecInit) { length += SpecInitBytes.Length; }
        foreach (ByteSearch.ByteSegment segment in PendingSegments) { length += segment.DataLength; }
        byte[] header = null; header = new byte[length];
        int offset = 0;
        if (withSpecInit)
        {
            Buffer.BlockCopy(SpecInitBytes, 0, header, offset, SpecInitBytes.Length); offset += SpecInitBytes.Length;
        }
        foreach (ByteSearch.ByteSegment segment in PendingSegments)
        {
            Buffer.BlockCopy(segment.SourceData, segment.Pos, header, offset, segment.DataLength); offset += segment.DataLength;
        }
        return MemoryManager.CreateReferencedBytesFrom(header);
    }

    public void ProcessBuffer(byte[] b, int c, int e, Guid f, ref long timestamp)
    {
        RawMPEG4Frame frame = ParseMpeg4Frame(b, c, e, f, ref timestamp);
        if (frame != null) { FrameReceived(frame); }
    }

    protected RawMPEG4Frame ParseMpeg4Frame(byte[] data, int pos, int len, Guid srcID, ref long timestamp)
    {
        RawMPEG4Frame frame = null;
        // The start code's last byte sits at pos + 3, after the three-byte prefix, so units
        // shorter than four bytes, or units running past the array end, yield no frame.
        if (data == null || len < 4 || data.Length - pos < len) { return frame; }
        int startCode = data[pos + 3];
        // Values 176, 181 and 32 to 47 are the MPEG-4 visual object sequence, visual object and
        // video object layer start codes; every other unit is treated as frame data.
        if (startCode != 176 && startCode != 181 && (startCode < 32 || startCode > 47))
        {
            // Data arriving before a complete header set can't be decoded, so it is dropped.
            if (SpecInitBytes == null) { return frame; }
            PendingSegments.Add(new ByteSearch.ByteSegment(data, pos, len));
            if (startCode == 182)
            {
                if (len < 5) { return frame; }
                // vop_coding_type is the top two bits of the byte after the start code; e.g. 0x45
                // >> 6 = 1, a P frame.
                int codingType = data[pos + 4] >> 6;
                switch (codingType)
                {
                    case 1:
                        if (!WaitingForIFrame) { RawMPEG4PFrame pFrame = new RawMPEG4PFrame(); pFrame.UndecodedRefData = GetHeader(false); frame = CountGovFrame(pFrame); }
                        else { PendingSegments.Clear(); }
                        break;
                    case 0:
                        RawMPEG4IFrame iFrame = new RawMPEG4IFrame(); iFrame.UndecodedRefData = GetHeader(true);
                        frame = CompleteFrameProcI(iFrame);
                        WaitingForIFrame = false;
                        break;
                    // B (2) and the remaining value 3 throw, after clearing the queue so their
                    // units don't merge into a later frame.
                    case 2:
                        PendingSegments.Clear();
                        throw new Exception("Неверный тип КАДРА : тип кадра = B");
                    default:
                        PendingSegments.Clear();
                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                }
                // Each emitted frame takes all units queued up to its VOP, so the queue restarts
                // empty.
                PendingSegments.Clear();
            }
        }
        else
        {
            bool headerChanged = false;
            if (startCode == 176)
            {
                // A header is replaced only when its bytes differ from the cached copy, so
                // repeated identical headers don't trigger a rebuild.
                if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, data, pos, len))
                {
                    SequenceHeader = new byte[len]; Array.Copy(data, pos, SequenceHeader, 0, len);
                    headerChanged = true;
                }
            }
            else if (startCode == 181)
            {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, pos, len))
                {
                    VisualObjectHeader = new byte[len]; Array.Copy(data, pos, VisualObjectHeader, 0, len);
                    headerChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, data, pos, len))
                {
                    VideoObjectLayerHeader = new byte[len]; Array.Copy(data, pos, VideoObjectLayerHeader, 0, len);
                    headerChanged = true;
                }
            }
            // The block is rebuilt only once all three headers exist and are non-empty.
            if (headerChanged && SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null && SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0)
            {
                MakeSpecHeaders();
            }
        }
        return frame;
    }

    protected RawMPEG4IFrame CompleteFrameProcI(RawMPEG4IFrame frame)
    {
        GovFrameCount = 0L;
        frame.SpecInitData = SpecInitBytes;
        return frame;
    }

    protected RawMPEG4PFrame CountGovFrame(RawMPEG4PFrame frame)
    {
        if (++GovFrameCount > CameraSettings.MaxGovSize)
        {
            PendingSegments.Clear();
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return frame;
    }
}
