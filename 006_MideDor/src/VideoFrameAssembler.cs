/*
 * Builds MPEG-4 Part 2 frames from chunks that each begin with a start code. Three configuration
 * headers are stored, and once all are non-empty they are joined into SpecInitBuffer: the visual
 * object sequence (0xB0), the visual object (0xB5) and the video object layer (0x20 to 0x2F).
 * Until then every other chunk is dropped. Later chunks collect in PendingChunks until a VOP start
 * code (0xB6) closes a frame, and its coding type picks an I-frame, with the configuration
 * prepended, or a P-frame. ProcessPayload passes each finished frame to FrameReceived, and
 * P-frames are discarded until the first I-frame after construction or ResetState.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

public class VideoFrameAssembler
{
    protected IBytesMemoryManager MemoryManager;
    /// <summary>
    /// Must be set before ProcessPayload, which invokes it without a null check.
    /// </summary>
    public FrameHandler FrameReceived;
    protected byte[] SpecInitBuffer;
    protected RawFrame[] FrameBuffer;
    protected long LastFrameTick;
    protected long LastPacketTime;
    protected long StreamStartTick;
    /// <summary>
    /// Number of P-frames since the last I-frame, reset by MakeIFrame.
    /// </summary>
    protected long GovFrameCount;
    protected byte[] VisualObjectSequenceHeader;
    protected byte[] VisualObjectHeader;
    protected byte[] VideoObjectLayerHeader;
    /// <summary>
    /// Stays true until an I-frame is built, and while true P-frames are thrown away.
    /// </summary>
    protected bool AwaitingKeyFrame = true;
    protected List<Mpeg4Utils.NalSegment> PendingChunks = new List<Mpeg4Utils.NalSegment>();

    public VideoFrameAssembler()
    {
        MemoryManager = MemoryManagerFactory.GetDefaultProvider().CreateBytesMemoryManager(16L * 1024 * 1024, 512 * 1024);
        FrameBuffer = new RawFrame[512];
    }

    /// <summary>
    /// Clears the stored headers and pending chunks so that nothing is emitted until all three
    /// headers and then an I-frame arrive again. GovFrameCount is left as it is.
    /// </summary>
    public virtual void ResetState()
    {
        AwaitingKeyFrame = true;
        VisualObjectSequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        SpecInitBuffer = null;
        PendingChunks.Clear();
    }

    /// <summary>
    /// Joins the headers in sequence, object, layer order. The caller checks that all three are
    /// non-empty first.
    /// </summary>
    private void BuildSpecInitBuffer()
    {
        int sequenceLength = VisualObjectSequenceHeader.Length;
        int objectLength = VisualObjectHeader.Length;
        SpecInitBuffer = new byte[sequenceLength + objectLength + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(VisualObjectSequenceHeader, 0, SpecInitBuffer, 0, sequenceLength);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitBuffer, sequenceLength, objectLength);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, SpecInitBuffer, sequenceLength + objectLength, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// First sums the lengths, then copies into one exact-size array. Only I-frames pass true and
    /// get SpecInitBuffer in front of their chunks.
    /// </summary>
    private IReferencedBytes CollectFrameBytes(bool includeSpecInit)
    {
        int total = includeSpecInit ? SpecInitBuffer.Length : 0;
        foreach (Mpeg4Utils.NalSegment chunk in PendingChunks)
            total += chunk.Length;

        var buffer = new byte[total];
        int position = 0;
        if (includeSpecInit)
        {
            Buffer.BlockCopy(SpecInitBuffer, 0, buffer, position, SpecInitBuffer.Length);
            position += SpecInitBuffer.Length;
        }
        foreach (Mpeg4Utils.NalSegment chunk in PendingChunks)
        {
            Buffer.BlockCopy(chunk.Data, chunk.Offset, buffer, position, chunk.Length);
            position += chunk.Length;
        }
        return MemoryManager.CreateReferencedBytesFrom(buffer);
    }

    public void ProcessPayload(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
    {
        RawMPEG4Frame frame = ParseFrame(data, offset, length, sourceId, ref timestamp);
        if (frame != null)
            FrameReceived.Invoke(frame);
    }

    /// <summary>
    /// Returns false when the bytes match the stored header, so the configuration buffer is rebuilt
    /// only when a header actually changes. Otherwise it stores a copy of the data.
    /// </summary>
    private static bool StoreIfChanged(ref byte[] header, byte[] data, int offset, int length)
    {
        if (Mpeg4Utils.RegionEquals(header, 0, header == null ? 0 : header.Length, data, offset, length))
            return false;

        header = new byte[length];
        Array.Copy(data, offset, header, 0, length);
        return true;
    }

    protected RawMPEG4Frame ParseFrame(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
    {
        RawMPEG4Frame frame = null;
        // Four bytes are needed because the start code value is the fourth byte, right after the
        // three-byte start code prefix.
        if (data == null || length < 4 || data.Length - offset < length)
            return frame;

        int startCode = data[offset + 3];
        if (startCode == 0xB0 || startCode == 0xB5 || (startCode >= 0x20 && startCode <= 0x2F))
        {
            bool headerChanged;
            if (startCode == 0xB0)
                headerChanged = StoreIfChanged(ref VisualObjectSequenceHeader, data, offset, length);
            else if (startCode == 0xB5)
                headerChanged = StoreIfChanged(ref VisualObjectHeader, data, offset, length);
            else
                headerChanged = StoreIfChanged(ref VideoObjectLayerHeader, data, offset, length);

            // Rebuilt only when a header changed and all three are present and non-empty. A
            // partial set leaves any earlier SpecInitBuffer in place.
            if (headerChanged
                && VisualObjectSequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null
                && VisualObjectSequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0)
            {
                BuildSpecInitBuffer();
            }
            return frame;
        }

        if (SpecInitBuffer == null)
            return frame;

        // The chunk is queued before its type is checked, so the VOP chunk itself is the last part
        // of the frame it closes.
        PendingChunks.Add(new Mpeg4Utils.NalSegment(data, offset, length));
        if (startCode == 0xB6)
        {
            if (length < 5)
                return frame;

            // The top two bits of the byte after the start code give the VOP coding type: 0 for I,
            // 1 for P, 2 for B and 3 for S.
            int codingType = data[offset + 4] >> 6;
            try
            {
                switch (codingType)
                {
                    case 0:
                        var iFrame = new RawMPEG4IFrame();
                        iFrame.UndecodedRefData = CollectFrameBytes(true);
                        frame = MakeIFrame(iFrame);
                        AwaitingKeyFrame = false;
                        break;
                    case 1:
                        if (!AwaitingKeyFrame)
                        {
                            var pFrame = new RawMPEG4PFrame();
                            frame = MakePFrame(pFrame);
                            pFrame.UndecodedRefData = CollectFrameBytes(false);
                        }
                        else
                        {
                            PendingChunks.Clear();
                        }
                        break;
                    case 2:
                        throw new Exception("Неверный тип КАДРА : тип кадра = B");
                    default:
                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                }
            }
            finally
            {
                // Runs on every exit, thrown B and S types included, so the next frame starts with
                // an empty list.
                PendingChunks.Clear();
            }
        }
        return frame;
    }

    protected RawMPEG4IFrame MakeIFrame(RawMPEG4IFrame frame)
    {
        GovFrameCount = 0;
        frame.SpecInitData = SpecInitBuffer;
        return frame;
    }

    protected RawMPEG4PFrame MakePFrame(RawMPEG4PFrame frame)
    {
        // The count rises before the check, so with a MaxGovLength of N the P-frame numbered N + 1
        // after an I-frame throws.
        long count = ++GovFrameCount;
        if (count > CameraConfig.MaxGovLength)
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraConfig.MaxGovLength + "), уменьшите размер GOV в настройке камеры.");
        return frame;
    }

    public delegate void FrameHandler(RawMPEG4Frame frame);
}
