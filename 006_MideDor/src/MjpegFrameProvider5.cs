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
public abstract class MjpegFrameProvider5 : LegacyFrameProvider
{
    protected MjpegFrameAssembler MjpegSink;

    public MjpegFrameProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        MjpegSink = new MjpegFrameAssembler(memoryManager);
        MjpegSink.FrameReceived = OnMjpegFrame;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        sessionId = Guid.NewGuid();
        startTicks = 0;
        streamId = Guid.NewGuid();
        endTicks = 0;
        return true;
    }

    /// <summary>
    /// Вызывается, когда построен очередной видеокадр.
    /// </summary>
    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        StampFrame(frame);

        PushFrame(frame);
    }
}
