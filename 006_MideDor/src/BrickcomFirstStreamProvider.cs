using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Web;
using System.Threading;

using Newtonsoft.Json;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// HttpIpCamera
/// Устанавливает по умолчанию порт 80 и HTTP - протокол. Если потоку устанавливается тип "MainStrem" - устанавливает Путь к потоку
/// как "/stream1". 
/// </summary>
public class BrickcomFirstStreamProvider : RtspFrameProvider
{
    protected Tantos_DetectionHelper DetectionHelper;
    #region constructor
    public BrickcomFirstStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.SetUserAgent("BRICKCOM_MEDIA_PLAYER (LIVE555 Streaming Media v2007.08.03)");
    }
    #endregion
    #region overrides
    /// <summary>
    /// The CancellationToken is passed unchanged to the base open.
    /// </summary>
    protected override bool OpenStream(CancellationToken b)
    {
        //Устанавливаем порт
        base.SetServerAndPort(80);
        //Устанавливаем протокол: RTSP-потоковый
        this.port = 554;
        //Если идентификатор потока "MainStream", то выбираем "/stream1"
        if (this.subParams.StreamType == Gardalor.StreamTypes.MainStream)
            this.auxiliaryText = "/stream1";

        // Ports and path are set before the base call because the base opens the connection with
        // whatever values are set at that moment. Port 80 is only a default, and 554 is the RTSP
        // port. Any stream type other than MainStream keeps the existing path.
        return base.OpenStream(b);
    }

    protected override void ClearSources()
    {
        // The base connection is closed first. The detection helper is released only when camera
        // motion detection is enabled. Setting it to null makes a second close skip this block.
        base.ClearSources();
        if (this.conParams.IsCamMDEnabled && (this.DetectionHelper != null))
        {
            this.DetectionHelper.FreeResources();
            this.DetectionHelper = null;
        }
    }
    #endregion
}
