using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// RTSP stream for one camera substream, with the URL built by MediaPathBuilder2.
/// </summary>
internal class BoschRtspSubStream : RtspFrameProvider
{

    public BoschRtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = true;
        // Only one connection type is offered: TCP, the default value of ConnectionType.
        StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
    }

    /// <summary>
    /// Возвращает путь к потоку видео.
    /// </summary>
    /// <returns>Путь к потоку видео.</returns>
    protected override string GetMediaPath()
    {
        return MediaPathBuilder2.CreateMediaPath(ConParams, SubParams);
    }

    /// <summary>
    /// Возвращает порт для связи со сдинственным потоком камеры.
    /// </summary>
    /// <returns>Порт камеры.</returns>
    protected override int GetTcpPort()
    {
        // The port is fixed at 554, whatever port the connection parameters hold.
        return 554;
    }
}
