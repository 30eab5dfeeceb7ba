/*
 * RTSP frame provider that always connects on fixed port 10554 with keep-alive on, picking the
 * unicast media path from the stream type.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class OnvifRtspUnicastConnection : RtspFrameProvider
{
    public const int UnicastRtspPort = 10554;

    public OnvifRtspUnicastConnection(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        client.UseKeepAlive = true;
    }

    protected override int GetTcpPort()
    {
        return UnicastRtspPort;
    }

    protected override string GetMediaPath()
    {
        // Main streams map to profile 1 and every other type to 2, e.g. Main gives
        // "/rtsp/unicast/DefaultProfile-01".
        int profileID = subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;

        return string.Format("/rtsp/unicast/DefaultProfile-0{0}", profileID);
    }
}
