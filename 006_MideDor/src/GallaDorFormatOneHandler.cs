using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// The GallaDor IR-IP2's MJPEG stream (its format one), as GallaDorPlugin registers it (RTP media, over UDP). Its own
/// wire format is given nowhere, so it plays the camera's RTSP stream of that format on the built RTSP base: the path
/// "/1" (the format's number) on RTSP port 554.
/// </summary>
public class GallaDorFormatOneHandler : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public GallaDorFormatOneHandler(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = 554;
        auxiliaryText = "/1";
    }

    // The camera takes no settings from the server (as the SimpleIP streams' SetCameraSettings).
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
