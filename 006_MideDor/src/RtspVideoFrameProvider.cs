using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Deprecated;

/// <summary>
/// Подключение поточного видео к IP-камерам.
/// </summary>
public abstract class RtspVideoFrameProvider : FrameProviderBase3
{
    protected VideoFrameSink FrameSink = new VideoFrameSink();

    public RtspVideoFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.FrameSink.OnVideoFrame = new VideoFrameSink.VideoFrameHandler(this.OnVideoFrame);
    }

    /// <summary>
    /// Инициализация подключения.
    /// </summary>
    protected override bool OnStarting(CancellationToken token)
    {
        this.FrameSink.Reset();
        this.StreamId = Guid.NewGuid();
        this.FrameTimestamp = 0;
        this.MetadataStreamId = Guid.NewGuid();
        this.MetadataTimestamp = 0;

        return true;
    }

    protected void OnVideoFrame(RawMPEG4Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.OnVideoFrameReady(frame);
    }
}
