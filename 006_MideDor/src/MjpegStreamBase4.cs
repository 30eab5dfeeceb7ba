using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

/// <summary>
/// Поток захвата видео по HTTP
/// </summary>
public abstract class MjpegStreamBase4 : HttpStreamSourceBase3
{
    /// <summary>
    /// ctor
    /// </summary>
    public MjpegStreamBase4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        
    }

    /// <summary>
    /// Метод получения видеопотока от камеры
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token)
    {
        //новый ид-р сессии - нужно очистить буфер
        StreamId = Guid.NewGuid();
        // Timestamps restart from zero with each new StreamId, so frames from a previous session
        // are not mixed in.
        FrameTimestamp = 0;

        var rtspCl = new MultipartFrameReader6(ResponseStream);
        while (!token.IsCancellationRequested)
        {
            var data = rtspCl.ReadFrame();

            // A null from the reader ends the session by exception; the base class decides whether
            // to reconnect.
            if (data == null)//ноль - кодек не смог выдать фрейм
            {
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }
            
            PushFrame(data);
        }
    }

    /// <summary>
    /// Empty frames are dropped silently; only frames that start with the JPEG SOI marker are
    /// forwarded.
    /// </summary>
    private void PushFrame(byte[] data)
    {
        if (data == null || data.Length == 0) return;

        //Если начало не равно FFD8, значит в потоке MJPEG была ошибка. Костыль ;)
        if (data[0] == 0xFF && data[1] == 0xD8)
        {
            // The frame is published before its data is attached, then queued into the buffer.
            var frame = new RawMJPEGFrame();
            FrameProviderBase3.PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }
}
