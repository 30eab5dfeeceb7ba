using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

/// <summary>
/// The GallaDor IR-IP2's MPEG-4 stream (its format three), as GallaDorPlugin registers it (RTP media, over UDP). Its own
/// wire format is given nowhere, so it plays the camera's RTSP stream of that format on the built RTSP base: the path
/// "/3" (the format's number) on RTSP port 554.
/// </summary>
public class GallaDorFormatThreeHandler : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public GallaDorFormatThreeHandler(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = 554;
        auxiliaryText = "/3";
    }

    // The camera takes no settings from the server (as the SimpleIP streams' SetCameraSettings).
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
