using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Same as the main-stream provider, but it also overrides the path and query hooks to return null,
/// so only "/stream1" and the base rules apply.
/// </summary>
public class BrickcomFirstStreamVariant : RtspFrameProvider
{
    #region constructor
    public BrickcomFirstStreamVariant(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.SetUserAgent("BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)");
    }
    #endregion
    #region overrides
    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        //Устанавливаем порт
        base.SetServerAndPort(80);
        //Устанавливаем протокол: RTSP-потоковый
        this.port = 554;
        //Если идентификатор потока "MainStream", то выбираем "/stream1"
        if (this.subParams.StreamType == Gardalor.StreamTypes.MainStream)
            this.auxiliaryText = "/stream1";

        return base.OpenStream(b);
    }
    /// <summary>
    /// Null means no custom path overrides auxiliaryText.
    /// </summary>
    protected string GetCustomPath()
    {
        return null;
    }
    protected string GetCustomQuery()
    {
        return null;
    }
    #endregion
}
