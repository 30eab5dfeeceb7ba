/*
 * MJPEG camera source that, on each Connect, derives host and port from the configured address and
 * fixes the request path before handing off to the base connection.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.SquashVideoStreaming;
using Basic.Config;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Frames.Container;
using Basic.Frames.Video;
using Basic.GizmoClient;
using Basic.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net;
using System.Threading;

public class MjpegCamera : MjpegFrameStreamBase
{
    
    public MjpegCamera(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        :base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken token)
    {
        // Passes the whole address as the default host and "80" as the default port; int.Parse
        // throws if the port part is not a number.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        Path2 = "/ipcam/mjpeg.cgi";
        ContentBase = $"http://{host}:{port}{Path2}";

        return base.Connect(token);
    }

    /// <summary>
    /// Gives the base no cookie header here and, below, no request suffix.
    /// </summary>
    protected override string GetCookieHeader()
    {
        return null;
    }

    protected override string GetRequestSuffix()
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
