using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

/// <summary>
/// Поток захвата видео по RTSP
/// </summary>
public abstract class H264StreamBase8  : FrameProviderBase3
{
    /// <summary>
    /// Assembles RTP payloads into whole H.264 frames and passes each one to OnH264Frame.
    /// </summary>
    protected H264FrameAssembler depacketizer = new H264FrameAssembler();

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public H264StreamBase8(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        depacketizer.FrameReceived = OnH264Frame;
    }
    
    /// <summary>
    /// Callback - gets ready frame
    /// </summary>
    /// <param name="frame"></param>
    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        PushFrame(frame);
    }

    /// <summary>
    /// Подготовка потока: сброс состояния парсера и идентификаторов сессии
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        // Runs before each session, so fragments left from a broken connection are not joined to
        // new data.
        depacketizer.Reset();//на каждый сеанс работы обнуляем состояние парсера

        //новый ид-р сессии - нужно очистить буфер
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        // Metadata gets its own session id and timestamp, reset with the video ones so both start
        // together.
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        
        return true;
    }
}
