using System;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Представляет собой поточную камеру по протоколу RTP.
/// 
/// Класс абстрактный. 
/// Конечные протоколы, поддерживающие потоковую передачу по RTP, должны наследоваться от этого класса.
/// </summary>
public abstract class MjpegFrameProvider5 : FrameProviderBase3
{
    protected MjpegFrameAssembler MjpegSink;

    public MjpegFrameProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        MjpegSink = new MjpegFrameAssembler(MemoryManager);
        MjpegSink.FrameReady = OnMjpegFrame;
    }

    protected override bool InitializeState(CancellationToken token)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    /// <summary>
    /// Вызывается, когда построен очередной видеокадр.
    /// </summary>
    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        PublishRawFrame(frame);

        RaiseVideoFrame(frame);
    }
}
