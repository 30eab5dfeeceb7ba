/*
 * Opens an RTSP stream through the base RtspFrameProvider and picks the request path by stream
 * type. OpenStream sets the address and port from the connection address. For Main and Extra
 * streams, the path helpers then overwrite the port with 554 and return the realmonitor path
 * before the base opens the stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using System.Threading;

public class RtspStreamProvider3
    : RtspFrameProvider
{
    public RtspStreamProvider3(
        ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Keep-alive is switched off on the RTSP client for every instance.
        client.UseKeepAlive = false;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Address,
            conParams.Address);
        // This parsed port, which defaults to 80, stays in use only for stream types other than
        // Main and Extra, since both path helpers reset it to 554.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Port,
            "80"));

        // Other stream types leave auxiliaryText unchanged.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            auxiliaryText = GetMainStreamPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = GetSubStreamPath();
        }

        return base.OpenStream(cancellationToken);
    }

    protected string GetMainStreamPath()
    {
        SetRtspPort();
        // Channel 1, subtype 0 for the main stream; the sub stream uses subtype 1.
        return "/cam/realmonitor?channel=1&subtype=0";
    }

    protected string GetSubStreamPath()
    {
        SetRtspPort();
        return "/cam/realmonitor?channel=1&subtype=1";
    }

    void SetRtspPort()
    {
        // 554 is the standard RTSP port.
        port = 554;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var networkCredential = new NetworkCredential(conParams.Login, conParams.Password);
        string address = NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Address,
            conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(
            conParams.Address,
            Basic.Utils.Network.AddressPart.Port,
            "80"));
    }
}
