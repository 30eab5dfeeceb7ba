using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// 006 Compro.cs's DvrPlugin registers it for its MJPEG extra stream over HTTP and calls its SetCameraSettings. The MJPEG
/// stream over HTTP on the built MjpegSubStreamBase6, asked at /mjpeg (no file gives the DVR's path: the plainest one for
/// its format) on the address's port, 80 when it names none.
/// </summary>
public class DvrMjpegStreamProvider : MjpegSubStreamBase6
{
    public DvrMjpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = Int32.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/mjpeg";
        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
    }

    /// <summary>As the Compro streams' beside it, the plug-in's settings call sets nothing on the device.</summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
