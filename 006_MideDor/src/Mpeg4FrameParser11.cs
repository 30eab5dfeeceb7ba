using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Gardalor;
using System.ServiceModel;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using System.Net.Sockets;
using Gardalor.Frames.Audio;

public class Mpeg4FrameParser11
{
    protected Gardalor.IBytesMemoryManager MemoryManager;
    /// <summary>
    /// Invoked without a null check, so it must be assigned before ProcessData is called.
    /// </summary>
    public FrameHandler OnFrame;
    public delegate void FrameHandler(Gardalor.Frames.Video.RawMPEG4Frame frame);

    protected Byte[] SpecInitBuffer;
    protected RawFrame[] FrameBuffer;
    protected Int64 FramePosition;
    protected Int64 PacketPosition;
    protected Int64 PacketCount;
    protected Int64 GovCounter;
    /// <summary>
    /// True until the first I-frame after construction or Reset. P-frames seen meanwhile are
    /// discarded.
    /// </summary>
    protected bool AwaitingKeyFrame = true;

    protected Byte[] SequenceHeader;
    protected Byte[] VisualObjectHeader;
    protected Byte[] VideoObjectLayer;

    /// <summary>
    /// Units of the frame being assembled, in arrival order. Cleared whenever a VOP unit with a
    /// known coding type has been handled.
    /// </summary>
    protected List<ByteSearch.ByteSegment> PendingPackets = new List<ByteSearch.ByteSegment>();


    public Mpeg4FrameParser11()
    {
        MemoryManager = MemoryManagerFactory.GetMemoryFactory().CreateBytesMemoryManager(1024 * 1024 * 16, 1024 * 512);
        FrameBuffer = new RawFrame[512];
    }



    /// <summary>
    /// After a reset, frames are dropped again until all three headers are seen and an I-frame
    /// follows.
    /// </summary>
    public virtual void Reset()
    {
        AwaitingKeyFrame = true;
        SequenceHeader = null;
        VisualObjectHeader = null;
        VideoObjectLayer = null;
        SpecInitBuffer = null;
        PendingPackets.Clear();
    }

    private void BuildSpecInitData()
    {
        SpecInitBuffer = new byte[SequenceHeader.Length + VisualObjectHeader.Length + VideoObjectLayer.Length];
        Buffer.BlockCopy(SequenceHeader, 0, SpecInitBuffer, 0, SequenceHeader.Length);
        Buffer.BlockCopy(VisualObjectHeader, 0, SpecInitBuffer, SequenceHeader.Length, VisualObjectHeader.Length);
        Buffer.BlockCopy(VideoObjectLayer, 0, SpecInitBuffer, SequenceHeader.Length + VisualObjectHeader.Length, VideoObjectLayer.Length);
    }

    /// <summary>
    /// Works in two passes: it first sums the lengths, then copies into one array. Example: with b
    /// true, a 30-byte SpecInitBuffer and units of 10 and 500 bytes give a 540-byte array with the
    /// headers first.
    /// </summary>
    private Gardalor.IReferencedBytes PackPendingPackets(bool b)
    {
        Int32 c = 0;

        if (b)
            c += SpecInitBuffer.Length;

        foreach (ByteSearch.ByteSegment t in PendingPackets)
            c += t._3Bm9LWcckCNLB2SRyyIqGo8Twxc;

        Byte[] e = null;
        e = new Byte[c];
        Int32 f = 0;

        if (b)
        {
            Buffer.BlockCopy(SpecInitBuffer, 0, e, f, SpecInitBuffer.Length);
            f += SpecInitBuffer.Length;
        }
        foreach (ByteSearch.ByteSegment t in PendingPackets)
        {
            Buffer.BlockCopy(t._YZUBn4S0DM4OZ6wkyQml7DAkbDd, t._e4cH66Dq9j5XKIJ3eUu5vDotU5g,
            e, f, t._3Bm9LWcckCNLB2SRyyIqGo8Twxc);
            f += t._3Bm9LWcckCNLB2SRyyIqGo8Twxc;
        }

        return MemoryManager.CreateReferencedBytesFrom(e);
    }


    public void ProcessData(Byte[] b, Int32 c, Int32 e, Guid f, ref Int64 m)
    {
        Gardalor.Frames.Video.RawMPEG4Frame p = ParseFrame(b, c, e, f, ref m);
        if (p != null)
            OnFrame(p);
    }

    protected Gardalor.Frames.Video.RawMPEG4Frame ParseFrame(Byte[] b, Int32 c, Int32 e, Guid f, ref Int64 m)
    {
        Gardalor.Frames.Video.RawMPEG4Frame p = null;

        // At least 4 bytes are needed because the start code value is read from the fourth byte.
        // Shorter or out-of-range input yields null.
        if (b == null || e < 4 || b.Length - c < e)
            return p;

        Int32 s = b[c + 3];
        if (s == 0xB0 || s == 0xB5 || s == 0x20 || s == 0x21 || s == 0x22 || s == 0x23 || s == 0x24 || s == 0x25 || s == 0x26 || s == 0x27 || s == 0x28 || s == 0x29 || s == 0x2a || s == 0x2b || s == 0x2c || s == 0x2d || s == 0x2e || s == 0x2f)
        {
            Boolean t = false;
            if (s == 0xB0)
            {
                // Each header is replaced only when its bytes differ from the stored copy, so
                // repeated identical headers do not rebuild SpecInitBuffer.
                if (ByteSearch.RangeEquals(SequenceHeader, 0, SequenceHeader == null ? 0 : SequenceHeader.Length, b, c, e) != true)
                {
                    SequenceHeader = new Byte[e];
                    System.Array.Copy(b, c, SequenceHeader, 0, e);
                    t = true;
                }
            }
            else if (s == 0xB5)
            {
                if (ByteSearch.RangeEquals(VisualObjectHeader, 0, VisualObjectHeader == null ? 0 : VisualObjectHeader.Length, b, c, e) != true)
                {
                    VisualObjectHeader = new Byte[e];
                    System.Array.Copy(b, c, VisualObjectHeader, 0, e);
                    t = true;
                }
            }
            else
            {
                if (ByteSearch.RangeEquals(VideoObjectLayer, 0, VideoObjectLayer == null ? 0 : VideoObjectLayer.Length, b, c, e) != true)
                {
                    VideoObjectLayer = new Byte[e];
                    System.Array.Copy(b, c, VideoObjectLayer, 0, e);
                    t = true;
                }
            }

            // SpecInitBuffer is rebuilt only when a header changed and all three headers are
            // non-empty.
            if (t == true)
                if (SequenceHeader != null && VisualObjectHeader != null && VideoObjectLayer != null &&
                    SequenceHeader.Length > 0 && VisualObjectHeader.Length > 0 && VideoObjectLayer.Length > 0)
                    BuildSpecInitData();
        }
        else
        {
            // Не SpecInitData
            if (SpecInitBuffer == null)
                return p;

            // Units arriving before all three headers are known were dropped above. Every other
            // non-header unit is added, not only VOP units, so for example GOV or user data units
            // become part of the next frame.
            PendingPackets.Add(new ByteSearch.ByteSegment(b, c, e));

            // 0xB6 is the VOP start code that closes a frame. A VOP shorter than 5 bytes returns
            // null but stays pending and joins the next frame.
            if (s == 0xB6)
            {
                // Full video frame received
                if (e < 5)
                    return p;

                // The top two bits of the byte after the start code are vop_coding_type: 0 = I, 1
                // = P, 2 = B, 3 = S. For example, 0x45 >> 6 = 1 gives a P-frame.
                Int32 q = b[c + 4] >> 6;
                if (q == 1)
                {
                    if (!AwaitingKeyFrame)
                    {
                        Gardalor.Frames.Video.RawMPEG4PFrame pFrame = new Gardalor.Frames.Video.RawMPEG4PFrame();

                        pFrame.UndecodedRefData = PackPendingPackets(false);
                        PendingPackets.Clear();

                        p = CheckGovSize(pFrame);
                    }
                    else
                    {
                        PendingPackets.Clear();
                    }
                }
                else if (q == 0)
                {
                    // I-frames carry the headers both inline ahead of the data and as
                    // SpecInitData, and AttachSpecInitData resets the GOV count.
                    Gardalor.Frames.Video.RawMPEG4IFrame iFrame = new Gardalor.Frames.Video.RawMPEG4IFrame();
                    iFrame.UndecodedRefData = PackPendingPackets(true);

                    p = AttachSpecInitData(iFrame);
                    AwaitingKeyFrame = false;
                }
                else if (q == 2)
                {
                    // B and S frames are rejected. Pending units are cleared before the throw so
                    // parsing can resume with the next frame.
                    PendingPackets.Clear();
                    throw new Exception("Неверный тип КАДРА : тип кадра = B");
                }
                else
                {
                    PendingPackets.Clear();
                    throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
                }

                PendingPackets.Clear();
            }
        }

        return p;
    }

    protected Gardalor.Frames.Video.RawMPEG4IFrame AttachSpecInitData(Gardalor.Frames.Video.RawMPEG4IFrame b)
    {
        GovCounter = 0;
        b.SpecInitData = SpecInitBuffer;
        return b;
    }

    protected Gardalor.Frames.Video.RawMPEG4PFrame CheckGovSize(Gardalor.Frames.Video.RawMPEG4PFrame b)
    {
        // GovCounter counts P-frames since the last I-frame. With MaxGovSize 30, the 31st P-frame
        // throws, after its units were already cleared.
        if (++GovCounter > CameraSettings.MaxGovSize)
            throw new ApplicationException("Слишком большой размер GOV (более " + CameraSettings.MaxGovSize + "), уменьшите размер GOV в настройке камеры.");

        return b;
    }
}
