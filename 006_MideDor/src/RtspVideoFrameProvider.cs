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
// The MPEG-4 frame assembler this base names is the built Mpeg4FrameParser3 (the same Reset, frame callback and
// ProcessData(bytes, offset, count, stream id, ref timestamp) under its names).
using VideoFrameSink = Mpeg4FrameParser3;

/// <summary>
/// Подключение поточного видео к IP-камерам.
/// </summary>
public abstract class RtspVideoFrameProvider : FrameProviderBase3
{
    protected VideoFrameSink FrameSink = new VideoFrameSink();

    public RtspVideoFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.FrameSink.FrameReceived = new VideoFrameSink.FrameReceivedHandler(this.OnVideoFrame);
    }

    /// <summary>
    /// Инициализация подключения.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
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
        base.PushFrame(frame);
    }
}
