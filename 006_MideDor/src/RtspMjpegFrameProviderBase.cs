using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Базовый класс для провайдера потоковой передачи MJPG
/// </summary>
public abstract class RtspMjpegFrameProviderBase : FrameProviderBase2
{
    protected ConnectionEventKind payloadReceiver;
    
    public RtspMjpegFrameProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Assembled MJPEG frames from payloadReceiver go to OnMjpegFrameReceived and from there to
        // OnVideoFrame.
        payloadReceiver = new ConnectionEventKind(ReferencedBytes);            
        payloadReceiver.MjpegFrameReceived = new ConnectionEventKind.MjpegFrameHandler(OnMjpegFrameReceived);
    }

    #region Параметры потокового видео

    protected override bool ConnectStream()
    {
        // Each connect starts a new stream and channel with counters at zero, so frames after a
        // reconnect are not numbered as part of the earlier stream.
        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;

        // Always succeeds; derived classes open the actual session.
        return true;
    }
    #endregion

    protected void OnMjpegFrameReceived(RawMJPEGFrame b)
    {            
        FrameProviderBase2.PrepareFrame(b);
        base.OnVideoFrame(b);
    }
}
