/*
 * Points the shared HTTP JPEG stream driver at the device's image CGI. InitializeStreamUrl builds
 * ContentBase from the configured address and channel settings, then lets the base class continue
 * with that URL. Health and status queries return no text.
 */
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// MJPEG driver implementation
/// </summary>
public class MjpegCameraProvider : HttpStreams
{
    public MjpegCameraProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        var address = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

    protected override bool InitializeStreamUrl(CancellationToken token)
    {
        // The port defaults to 80 when the address carries none.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        devicePort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/cgi-bin";

        if(conParams.IsMultiChannelServer)
            ContentBase = string.Format("http://{0}:{1}{2}{3}", host, devicePort, Path2, string.Format("/video.jpg?cam={0}",conParams.ChannelNum));
        else
            ContentBase = string.Format("http://{0}:{1}{2}{3}", host, devicePort, Path2, "/quad.jpg");

        return base.InitializeStreamUrl(token);
    }

    #region Connectables

    protected override string GetHealthText()
    {
        return null;
    }

    protected override string GetStatusText()
    {
        return null;
    }

    #endregion
}
