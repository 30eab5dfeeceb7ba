using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// HttpIpCamera
/// Устанавливает по умолчанию порт 80 и HTTP - протокол. Если потоку устанавливается тип "SubStrem" - устанавливает Путь к потоку
/// как "/stream2". 
/// </summary>
public class BrickcomSecondStreamProvider : RtspFrameProvider
{
    #region constructor
    public BrickcomSecondStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.SetUserAgent("BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)");
    }
    #endregion
    #region overrides
    /// <summary>
    /// Same order as the first-stream provider: port, RTSP port and path are set before the base
    /// opens. Only SubStream gets "/stream2".
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        //Устанавливаем порт
        base.SetServerAndPort(80);
        //Устанавливаем протокол: RTSP-потоковый
        this.port = 554;
        //Если идентификатор потока "SubStream", то выбираем "/stream2"
        if (this.subParams.StreamType == Gardalor.StreamTypes.Sub)
            this.auxiliaryText = "/stream2";

        return base.OpenStream(b);
    }
    /// <summary>
    /// Returning null leaves the path to auxiliaryText and the base class.
    /// </summary>
    protected string GetCustomPath()
    {
        return null;
    }
    /// <summary>
    /// No extra query string is added to the stream address.
    /// </summary>
    protected string GetCustomQuery()
    {
        return null;
    }
    #endregion
}
