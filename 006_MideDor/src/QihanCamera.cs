/*
 * RTSP frame provider for Qihan cameras that always uses TCP port 554 and chooses the media path
 * from the sub-stream's type. Stream opening is wrapped in a lock keyed by address and port. It
 * also acts as a PTZ controller factory, keeping the last controller it built in a field.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Threading;
using Gardalor.IpDevices.PTZ;
using Basic.Utils.Threading;
using Basic.Utils.Network;

public class QihanCamera : RtspFrameProvider, IPtzControllerFactory
{
    private MideDor.CgiPtzController4 _ptz_controller;

    public QihanCamera(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        client.UseKeepAlive = false;
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        // Ставим блокировку на base.ConnectLocked

        string lock_str = String.Format("{0}:{1}", ipAddress, GetTcpPort());

        using (new Basic.Utils.Threading.HashLock<string>(lock_str))
        {
            return base.OpenStream(ct);
        }
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        string url = null;

        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
        {
            url = "/tcp_live/ch0_0";
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            url = "/tcp_live/ch0_1";
        }

        // Null for any stream type other than MainStream or Extra.
        return url;
    }

    public IPtzController CreatePtzController()
    {
        // Joins the host part of the address with the port stored under key 5000; each call builds
        // a new controller and overwrites the field.
        _ptz_controller = new MideDor.CgiPtzController4(AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address) + ":" + conParams.ExternalNetworkPortStorage[5000].PortValue, conParams.Login, conParams.Password);

        return _ptz_controller;
    }
}
