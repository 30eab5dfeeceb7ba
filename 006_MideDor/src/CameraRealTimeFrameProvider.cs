using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public abstract class CameraRealTimeFrameProvider : FrameProviderBase2
{
    protected ConnectionEventKind frameDispatcher;

    public CameraRealTimeFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameDispatcher = new ConnectionEventKind(ReferencedBytes);
        frameDispatcher.MjpegFrameReceived = new ConnectionEventKind.MjpegFrameHandler(OnMjpegFrame);
    }

    protected override bool Connect()
    {
        // Each call starts a new stream and channel identity and resets both counters, so frame
        // numbering restarts at zero on every connect.
        StreamId = Guid.NewGuid();
        FrameIndex = 0L;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0L;
        return true;
    }

    /// <summary>
    /// MJPEG frames assembled by the dispatcher arrive here and are registered before being
    /// published as video.
    /// </summary>
    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        FrameProviderBase2.RegisterFrame(frame);
        base.PublishVideoFrame(frame);
    }
}
