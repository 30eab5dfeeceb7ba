/*
 * Pulls ONVIF-path RTSP video, asking RtspPortResolver for the port each time GetTcpPort is
 * called, and chooses /Onvif/live/1/1 for the main stream and /Onvif/live/1/2 for any other.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class OnvifStream : RtspFrameProvider
{
    private readonly RtspPortResolver _portResolver;

    public OnvifStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _portResolver = new RtspPortResolver(conParams, tcpClientFactory);
    }

    protected override int GetTcpPort()
    {
        return _portResolver.ResolvePort();
    }

    protected override string GetMediaPath()
    {
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            return "/Onvif/live/1/1";
        else
            return "/Onvif/live/1/2";
    }
}
