using System;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Представляет собой поточную камеру по протоколу RTP.
/// 
/// Класс абстрактный. 
/// Конечные протоколы, поддерживающие потоковую передачу по RTP, должны наследоваться от этого класса.
/// </summary>
public abstract class H264FrameProvider3 : FrameProviderBase3
{
    protected H264Depacketizer Dispatcher = new H264Depacketizer();

    public H264FrameProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Dispatcher.FrameReady = OnH264Frame;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        Dispatcher.Reset();

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    /// <summary>
    /// Вызывается, когда построен очередной видеокадр.
    /// </summary>
    protected void OnH264Frame(RawH264Frame frame)
    {
        PublishRawFrame(frame);

        PushFrame(frame);
    }
}
