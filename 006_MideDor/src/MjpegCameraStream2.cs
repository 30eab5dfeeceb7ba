/*
 * Raw-TCP MJPEG source whose only work is to fill host and port from the configured address before
 * HttpCameraStreamBase2 opens the connection.
 */
using Gardalor.Config;
using Gardalor.Frames.Video;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Utils.Network;
using System.Net;
using System.Threading;

public class MjpegCameraStream2 : HttpCameraStreamBase2
{
    public MjpegCameraStream2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        // Must run before base.OpenStream, which connects with host and port; "80" is the default
        // argument for the port part, and a non-numeric port makes int.Parse throw.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        return base.OpenStream(token);
    }

    /// <summary>
    /// Unlike in MjpegCamera, these two methods are not overrides, and both return null.
    /// </summary>
    protected string GetCookieHeader()
    {
        return null;
    }

    protected string GetRequestSuffix()
    {
        return null;
    }

    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
