/*
 * Holds a frame of one type made of RTP packets. Each instance keeps its own referenced list copy,
 * which Dispose releases, and both Packets and CopyFrame throw once the frame is disposed.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rtsp.MediaSources;
using System;

internal class RtpPackedFrame : IDisposable, IReferencedData
{
    public readonly RtpFrameTypes FrameType;
    private readonly ReferencedList<RtpPacket> packets;
    private volatile bool isDisposed;
    public ReferencedList<RtpPacket> Packets { get { if (isDisposed) throw new ObjectDisposedException("Rtsp gjyioiwwr"); return packets; } }
    
    public RtpPackedFrame(RtpFrameTypes rtpFrameType, ReferencedList<RtpPacket> rtpPackets)
    {
        if (rtpPackets == null)
            throw new ArgumentNullException("rtpPackets");
        FrameType = rtpFrameType;
        packets = rtpPackets.CreateReferencedListCopy();
    }

    public void Dispose()
    {
        if (isDisposed) return;
        try
        {
            packets.Dispose();
            // The flag is set only after the list disposes without error; a failure is logged and
            // leaves the frame not marked disposed.
            isDisposed = true;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Rtsp Disposed dfg,dgflfdlg");
        }
    }
    public IReferencedData CreateReferencedCopy()
    {
        return CopyFrame();
    }

    public RtpPackedFrame CopyFrame()
    {
        if (isDisposed) throw new ObjectDisposedException("Rtsp gfdmfdmlaadl");
        return new RtpPackedFrame(FrameType, packets);
    }



    /// <summary>
    /// Every type except G711U counts as video, so Mjpeg and H.265 frames are video too.
    /// </summary>
    public bool IsVideo { get { return FrameType != RtpFrameTypes.G711U; } }
    /// <summary>
    /// Only H264P, H264B and H265P depend on earlier frames; every other type, audio included,
    /// counts as independent.
    /// </summary>
    public bool IsIndependentFrame { get { return FrameType != RtpFrameTypes.H264P && FrameType != RtpFrameTypes.H264B && FrameType != RtpFrameTypes.H265P; } }
}
