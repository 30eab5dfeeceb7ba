using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

class CodecFallbackStream : RtspFrameProvider
{
    protected CameraConfigClient streamProvider;

    public CodecFallbackStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        streamProvider = new CameraConfigClient(conParams);
    }

    protected override int GetTcpPort()
    {
        // The codec mode is taken from the RTSP port reported by the camera configuration.
        return streamProvider.GetRtspPort();
    }
    
    /// <summary>
    /// Подключение с кодеком H264, при неудаче - по ссылке по умолчанию
    /// </summary>
    /// <returns></returns>
    protected override bool OpenStream(CancellationToken b)
    {
        SetServerAndPort(80);
        
        bool isConnected;
        try
        {
            string path = streamProvider.FetchStreamInfo();
            auxiliaryText = streamProvider.GetStreamUrl(path, "H264", subParams.StreamType);
            // The first attempt uses the H264 stream path read from the camera configuration.
            isConnected = base.OpenStream(b);
        }
        catch (OutOfMemoryException)
        {
            // Out-of-memory is rethrown so that it is never turned into an ordinary fallback.
            throw;
        }
        catch (Exception e)
        {
            // если где-то не так. например - не смогли получить конфиг, идем подключаться на немытый
            // Это нормально. Нет прав на доступ к конфигу.
            Logger.WriteExceptionInfo(e, "Попытка подключения не удалась EEB0E752-A0A6-4B00-B472-E8100AE07416");
            isConnected = false;
        }
        // The default RTSP address is tried both after an exception and after a plain failed
        // connect.
        if (!isConnected)
        {
            auxiliaryText = streamProvider.GetRtspUrl(subParams.StreamType);
            isConnected = base.OpenStream(b);
        }
        return isConnected;
    }
}
