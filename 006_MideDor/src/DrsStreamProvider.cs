/*
 * An RTSP frame provider with keep-alive on. It picks its media path from the stream format and
 * gets its port from RtspPortResolver3 over the camera's HTTP interface.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

class DrsStreamProvider : RtspFrameProvider
{
    public DrsStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.UseKeepAlive = true;
    }

    protected override string GetMediaPath()
    {
        // JPEG selects the MJPEG path, and every other format falls through to the H.264 path, not
        // only H264.
        if (SubParams.StreamFormat == VideoStreamFormats.JPEG)
            return "/0?videoCodecType=MJPEG";
        else
            return "/2?videoCodecType=H.264";
    }
    protected override int GetTcpPort()
    {
        return RtspPortResolver3.GetRtspPort(ConParams, SubParams);
    }
}
