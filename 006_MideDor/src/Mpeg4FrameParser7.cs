using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class Mpeg4FrameParser7 {
    /// <summary>
    /// A pool of 16777216 bytes (16 MiB) in blocks of 524288 (512 KiB), from which assembled frame
    /// buffers are taken.
    /// </summary>
    protected IBytesMemoryManager MemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(16777216, 524288);
    public FrameHandler FrameReceived;

    public Mpeg4FrameParser7() {
        FrameBuffer = new RawFrame[512];
    }

    public delegate void FrameHandler(RawMPEG4Frame frame);

    protected byte[] SpecInitData;
    protected bool AwaitingKeyFrame = true;
    protected RawFrame[] FrameBuffer;
    protected long ReservedValueA;

    protected long ReservedValueB;

    protected long ReservedValueC;
    protected long GovFrameCount;
    protected byte[] SequenceHeader;
    protected byte[] VisualObjectHeader;
    protected byte[] VideoObjectLayerHeader;
    protected List<ByteSearch.ByteSegment> PendingChunks = new List<ByteSearch.ByteSegment>();

    public virtual void Reset() {
        AwaitingKeyFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        SpecInitData = null;
        PendingChunks.Clear();
    }

    /// <summary>
    /// Layout is sequence header, then visual object header, then video object layer header. For
    /// example, lengths 10, 9 and 18 give 37 bytes, with the second header at offset 10 and the
    /// third at offset 19.
    /// </summary>
    private void BuildSpecInitData() {
        SpecInitData = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, SpecInitData, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitData, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, SpecInitData, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Joins the pending units into one new buffer, with SpecInitData first when the flag is set.
    /// The segments still point into the caller's arrays, so the copy must happen before those
    /// arrays are reused.
    /// </summary>
    private IReferencedBytes AssembleFrameData(bool withSpecInit) {
        int length = 0;
        if (withSpecInit) length += SpecInitData.Length;

        foreach (ByteSearch.ByteSegment chunk in PendingChunks)
            length += chunk.Length;

        byte[] data = null;
        data = new byte[length];
        int offset = 0;
        if (withSpecInit) {
            Buffer.BlockCopy(SpecInitData, 0, data, offset, SpecInitData.Length);
            offset += SpecInitData.Length;
        }

        foreach (ByteSearch.ByteSegment chunk in PendingChunks) {
            Buffer.BlockCopy(chunk.Data, chunk.Offset, data, offset, chunk.Length);
            offset += chunk.Length;
        }
        return MemoryManager.CreateReferencedBytesFrom(data);
    }

    /// <summary>
    /// FrameReceived is called without a null check, so a handler must be attached before the first
    /// complete frame arrives.
    /// </summary>
    public void ProcessBuffer(byte[] b, int c, int e, Guid f, ref long m) {
        RawMPEG4Frame frame = ParseMpeg4Frame(b, c, e, f, ref m);
        if (frame != null)
            FrameReceived(frame);
    }

    /// <summary>
    /// Each call must be given exactly one unit that starts with a 4-byte start code. Byte 3 is the
    /// start-code value. Units shorter than 4 bytes, or that run past the array, are ignored.
    /// </summary>
    protected RawMPEG4Frame ParseMpeg4Frame(byte[] b, int c, int e, Guid f, ref long m) {
        RawMPEG4Frame frame = null;
        if (b == null || e < 4 || b.Length - c < e) return frame;
        int startCode = b[c + 3];

        // 0xB0, 0xB5 and 0x20–0x2F are configuration headers. They are stored and never emitted as
        // frames.
        if (startCode == 0xB0 || startCode == 0xB5 || (startCode >= 32 && startCode <= 47)) {
            bool headerChanged = false;
            if (startCode == 0xB0) {
                // A header is copied and SpecInitData rebuilt only when its bytes differ from the
                // cached copy, so repeated identical headers cost only a comparison.
                if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, b, c, e)) {
                    SequenceHeader = new byte[e];
                    Array.Copy(b, c, SequenceHeader, 0, e);
                    headerChanged = true;
                }
            } else if (startCode == 0xB5) {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, b, c, e)) {
                    VisualObjectHeader = new byte[e];
                    Array.Copy(b, c, VisualObjectHeader, 0, e);
                    headerChanged = true;
                }
            } else if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, b, c, e)) {
                VideoObjectLayerHeader = new byte[e];
                Array.Copy(b, c, VideoObjectLayerHeader, 0, e);
                headerChanged = true;
            }

            // SpecInitData is built only once all three headers are present and non-empty.
            if (headerChanged && SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null && SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0)
                BuildSpecInitData();
            return frame;
        }

        // Until SpecInitData exists, every non-header unit is discarded rather than queued.
        if (SpecInitData == null) return frame;
        // Any non-header unit, such as user data or a group-of-VOP header, stays queued until the
        // next 0xB6 unit closes the frame.
        PendingChunks.Add(new ByteSearch.ByteSegment(b, c, e));
        // 0xB6 is a video object plane. The top two bits of the next byte give the coding type: 0
        // is I, 1 is P, 2 is B, 3 is S.
        if (startCode == 0xB6) {
            // The unit has just been queued, so a VOP too short to read its type stays pending and
            // is joined into the next frame.
            if (e < 5) return frame;
            int codingType = b[c + 4] >> 6;
            switch (codingType) {
                case 1:
                    if (!AwaitingKeyFrame) {
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
                        pFrame.UndecodedRefData = AssembleFrameData(false);
                        frame = ValidateGovSize(pFrame);
                    } else {
                        PendingChunks.Clear();
                    }
                    break;
                case 0:
                    RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
                    iFrame.UndecodedRefData = AssembleFrameData(true);
                    frame = PrepareIFrame(iFrame);
                    AwaitingKeyFrame = false;
                    break;
                case 2:
                    // B and S frames throw instead of being skipped, so the caller's decoding of
                    // this stream stops.
                    PendingChunks.Clear();
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    PendingChunks.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }
            // Clears the queue after a frame is emitted or dropped, so the next frame starts
            // empty.
            PendingChunks.Clear();
        }
        return frame;
    }

    protected RawMPEG4IFrame PrepareIFrame(RawMPEG4IFrame b) {
        GovFrameCount = 0;
        b.SpecInitData = SpecInitData;
        return b;
    }

    protected RawMPEG4PFrame ValidateGovSize(RawMPEG4PFrame b) {
        GovFrameCount++;
        if (GovFrameCount > CameraSettings.MaxGovSize)
        {
            PendingChunks.Clear();
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }
        return b;
    }
}
