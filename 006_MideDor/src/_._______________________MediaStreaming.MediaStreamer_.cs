using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// RTSP stream for one camera substream, with the URL built by MediaPathBuilder2.
/// </summary>
internal class BoschRtspSubStream : RtspStreamBase2
{

    public BoschRtspSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.SetEnabled(true);
        // Only one connection type is offered, the default value of ConnectionType.
        ConnectionTypes = new[] { default(ConnectionType) };
    }

    /// <summary>
    /// Возвращает путь к потоку видео.
    /// </summary>
    /// <returns>Путь к потоку видео.</returns>
    protected override string CreateMediaPath()
    {
        return MediaPathBuilder2.CreateMediaPath(ConParams, SubParams);
    }

    /// <summary>
    /// Возвращает порт для связи со сдинственным потоком камеры.
    /// </summary>
    /// <returns>Порт камеры.</returns>
    protected override int GetRtspPort()
    {
        // The port is fixed at 554, whatever port the connection parameters hold.
        return 554;
    }
}
