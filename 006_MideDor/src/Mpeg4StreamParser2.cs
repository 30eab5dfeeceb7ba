using System;
using System.Collections.Generic;
using RawFrame = Gardalor.Frames.RawFrame;
using RawMJPEGFrame = Gardalor.Frames.Video.RawMJPEGFrame;
using IBytesMemoryManager = Gardalor.IBytesMemoryManager;
using IReferencedBytes = Gardalor.IReferencedBytes;
using RawMPEG4IFrame = Gardalor.Frames.Video.RawMPEG4IFrame;
using RawMPEG4PFrame = Gardalor.Frames.Video.RawMPEG4PFrame;
using Gardalor.Frames.Video;
using System.Runtime.InteropServices;
using Basic.CommonStructsAndTypes;
using Basic.Utils;


public class Mpeg4StreamParser2
{
    public delegate void Mpeg4FrameHandler(RawMPEG4Frame frame);
    protected IBytesMemoryManager MemoryManager;

    public Mpeg4FrameHandler FrameReceived;


    /// <summary>
    /// Sequence, visual-object and video-object-layer headers joined in that order. It stays null
    /// until all three have been seen non-empty.
    /// </summary>
    protected byte[] CombinedSpecHeader;

    protected RawFrame[] FrameBuffer;

    protected long SpareLongA;

    protected long SpareLongB;

    protected long SpareLongC;

    protected long GovCounter;

    protected byte[] SequenceHeader;

    protected byte[] VisualObjectHeader;

    protected byte[] VideoObjectLayerHeader;

    protected bool AwaitingIFrame = true;

    /// <summary>
    /// Units received since the last VOP. They are joined into the next frame's data and then
    /// cleared.
    /// </summary>
    protected List<ByteSearch.ByteSegment> PendingSegments = new List<ByteSearch.ByteSegment>();

    public Mpeg4StreamParser2()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(65536L*256, 16384*32);
        FrameBuffer = new RawFrame[512];
    }

    /// <summary>
    /// Forgets all headers and buffered units, so a new combined header is needed before any frame
    /// is produced. GovCounter is left unchanged.
    /// </summary>
    public virtual void Reset()
    {
        AwaitingIFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayerHeader = null;
        CombinedSpecHeader = null;
        PendingSegments.Clear();
    }

    /// <summary>
    /// Needs all three headers to be non-null. Example: header lengths 18, 9 and 20 give a 47-byte
    /// array with the last header at offset 27.
    /// </summary>
    private void BuildCombinedSpecHeader()
    {
        CombinedSpecHeader = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, CombinedSpecHeader, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, CombinedSpecHeader, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, CombinedSpecHeader, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    /// <summary>
    /// Sums the lengths first, then copies into one array. Example: a 47-byte header plus segments
    /// of 10 and 3000 bytes gives 3057 bytes, with the segments starting at offset 47.
    /// </summary>
    private IReferencedBytes AssembleFrameData(bool withSpecHeader)
    {
        int ik = 0;
        if (withSpecHeader)
        {
            ik += CombinedSpecHeader.Length;
        }
        foreach (ByteSearch.ByteSegment p in PendingSegments)
        {
            ik += p.Length;
        }

        byte[] byOpenHere = null;
        byOpenHere = new byte[ik];

        int i = 0;

        if (withSpecHeader)
        {
            Buffer.BlockCopy(CombinedSpecHeader, 0, byOpenHere, i, CombinedSpecHeader.Length);
            i += CombinedSpecHeader.Length;
        }

        foreach (ByteSearch.ByteSegment t in PendingSegments)
        {
            Buffer.BlockCopy(t.Data, t.Offset, byOpenHere, i, t.Length);
            i += t.Length;
        }

        return MemoryManager.CreateReferencedBytesFrom(byOpenHere);
    }

    /// <summary>
    /// FrameReceived must be assigned before a frame is produced; otherwise invoking it throws
    /// NullReferenceException.
    /// </summary>
    public void PushData(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
    {
        RawMPEG4Frame frame = ParseFrame(data, offset, length, sourceId, ref timestamp);
        if (frame != null)
        {
            FrameReceived(frame);
        }
    }

    protected RawMPEG4Frame ParseFrame(byte[] data, int offset, int length, Guid sourceId, ref long timestamp)
    {
        RawMPEG4Frame frame = null;

        // Units shorter than 4 bytes, or whose length runs past the end of data, are ignored.
        if (data == null || length < 4)
        {
            return frame;
        }

        if (data.Length - offset < length)
        {
            return frame;
        }

        // The fourth byte is read as the start code. The first three bytes are not checked.
        int startCode = data[offset + 3];
        if (startCode == 0xB0 || startCode == 0xB5 || (startCode >= 0x20 && startCode <= 0x2f))
        {
            bool headerChanged = false;
            if (startCode == 0xB0)
            {
                // The stored copy is replaced only when the bytes differ, so headerChanged marks a
                // real change. Header units always return null and are never buffered.
                if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, data, offset, length))
                {
                    SequenceHeader = new byte[length];
                    Array.Copy(data, offset, SequenceHeader, 0, length);
                    headerChanged = true;
                }
            }
            else if (startCode == 0xB5)
            {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, offset, length))
                {
                    VisualObjectHeader = new byte[length];
                    Array.Copy(data, offset, VisualObjectHeader, 0, length);
                    headerChanged = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, data, offset, length))
                {
                    VideoObjectLayerHeader = new byte[length];
                    Array.Copy(data, offset, VideoObjectLayerHeader, 0, length);
                    headerChanged = true;
                }

            }

            if (headerChanged == true)
            {
                // The combined header is rebuilt only once all three headers exist and are
                // non-empty.
                if (SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null)
                {
                    if (SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0)
                    {
                        BuildCombinedSpecHeader();
                    }
                }
            }

            return frame;
        }

        // Before the first complete header set, picture units are dropped rather than buffered.
        if (CombinedSpecHeader == null)
        {
            return frame;
        }

        // Units that are not VOPs (start code B6) accumulate here and become part of the next
        // VOP's frame.
        PendingSegments.Add(new ByteSearch.ByteSegment(data, offset, length));
        if (startCode == 0xB6)
        {
            // A VOP too short to hold its type byte stays buffered, and null is returned.
            if (length < 5)
            {
                return frame;
            }
            // The top two bits of the byte after the start code give the VOP type: 0 is I, 1 is P,
            // 2 is B and 3 is S. Example: 0x47 >> 6 = 1, so the unit is a P frame.
            int frameType = data[offset + 4] >> 6;
            switch (frameType)
            {
                case 1:
                    if (AwaitingIFrame == false)
                    {
                        RawMPEG4PFrame pFrame = new RawMPEG4PFrame();
                        pFrame.UndecodedRefData = AssembleFrameData(false);
                        PendingSegments.Clear();
                        frame = TrackGovFrame(pFrame);
                    }
                    else
                    {
                        PendingSegments.Clear();
                    }
                    break;
                case 0:
                    {
                        RawMPEG4IFrame iFrame = new RawMPEG4IFrame();
                        iFrame.UndecodedRefData = AssembleFrameData(true);
                        frame = StartGov(iFrame);
                        AwaitingIFrame = false;
                        break;
                    }
                case 2:
                    PendingSegments.Clear();
                    // B and S types throw. The buffer is cleared first, so the next call starts
                    // with nothing pending.
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                default:
                    PendingSegments.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
            }
            PendingSegments.Clear();
        }
        return frame;
    }

    protected RawMPEG4IFrame StartGov(RawMPEG4IFrame frame)
    {
        GovCounter = 0;
        frame.SpecInitData = CombinedSpecHeader;
        return frame;
    }

    protected RawMPEG4PFrame TrackGovFrame(RawMPEG4PFrame frame)
    {
        if (++GovCounter > CameraSettings.MaxGovSize)
        {
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");
        }

        return frame;
    }

}
