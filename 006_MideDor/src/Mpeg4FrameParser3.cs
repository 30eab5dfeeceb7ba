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

    private void MakeSpecHeaders()
    {
        SpecInitBytes = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayerHeader.Length];
        Buffer.BlockCopy(SequenceHeader, 0, SpecInitBytes, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitBytes, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayerHeader, 0, SpecInitBytes, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayerHeader.Length);
    }

    private IReferencedBytes GetHeader(bool b)
    {
        int c = 0;
        if (b) { c += SpecInitBytes.Length; }
        foreach (ByteSearch.ByteSegment t in PendingSegments) { c += t.DataLength; }
        byte[] d = null; d = new byte[c];
        int f = 0;
        if (b)
        {
            Buffer.BlockCopy(SpecInitBytes, 0, d, f, SpecInitBytes.Length); f += SpecInitBytes.Length;
        }
        foreach (ByteSearch.ByteSegment t in PendingSegments)
        {
            Buffer.BlockCopy(t.SourceData, t.Pos, d, f, t.DataLength); f += t.DataLength;
        }
        return MemoryManager.CreateReferencedBytesFrom(d);
    }

    public void ProcessBuffer(byte[] b, int c, int e, Guid f, ref long timestamp)
    {
        RawMPEG4Frame frame = ParseMpeg4Frame(b, c, e, f, ref timestamp);
        if (frame != null) { FrameReceived(frame); }
    }

    protected RawMPEG4Frame ParseMpeg4Frame(byte[] data, int pos, int len, Guid srcID, ref long timestamp)
    {
        RawMPEG4Frame frame = null;
        if (data == null || len < 4 || data.Length - pos < len) { return frame; }
        int b = data[pos + 3];
        if (b != 176 && b != 181 && (b < 32 || b > 47))
        {
            if (SpecInitBytes == null) { return frame; }
            PendingSegments.Add(new ByteSearch.ByteSegment(data, pos, len));
            if (b == 182)
            {
                if (len < 5) { return frame; }
                int c = data[pos + 4] >> 6;
                switch (c)
                {
                    case 1:
                        if (!WaitingForIFrame) { RawMPEG4PFrame f0 = new RawMPEG4PFrame(); f0.UndecodedRefData = GetHeader(false); frame = CountGovFrame(f0); }
                        else { PendingSegments.Clear(); }
                        break;
                    case 0:
                        RawMPEG4IFrame f1 = new RawMPEG4IFrame(); f1.UndecodedRefData = GetHeader(true);
                        frame = CompleteFrameProcI(f1);
                        WaitingForIFrame = false;
                        break;
                    case 2:
                        PendingSegments.Clear();
                        throw new Exception("Неверный тип КАДРА : тип кадра = B");
                    default:
                        PendingSegments.Clear();
                        throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                }
                PendingSegments.Clear();
            }
        }
        else
        {
            bool flag = false;
            if (b == 176)
            {
                if (!ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, data, pos, len))
                {
                    SequenceHeader = new byte[len]; Array.Copy(data, pos, SequenceHeader, 0, len);
                    flag = true;
                }
            }
            else if (b == 181)
            {
                if (!ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, data, pos, len))
                {
                    VisualObjectHeader = new byte[len]; Array.Copy(data, pos, VisualObjectHeader, 0, len);
                    flag = true;
                }
            }
            else
            {
                if (!ByteSearch.RangeEquals(VideoObjectLayerHeader, 0, VideoObjectLayerHeader == null ? 0 : VideoObjectLayerHeader.Length, data, pos, len))
                {
                    VideoObjectLayerHeader = new byte[len]; Array.Copy(data, pos, VideoObjectLayerHeader, 0, len);
                    flag = true;
                }
            }
            if (flag && SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayerHeader != null && SequenceHeader.Length != 0 && VisualObjectHeader.Length != 0 && VideoObjectLayerHeader.Length != 0)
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
