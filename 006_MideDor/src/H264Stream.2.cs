/*
 * Streams over RTSP from the fixed path /mobotix.h264 on port 554, the standard RTSP port; the
 * base class does the rest.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

class H264Stream : RtspFrameProvider
{
    public H264Stream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/mobotix.h264";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
