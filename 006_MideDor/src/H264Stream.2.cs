using Gardalor.RealTimeFrameProviding;

class H264Stream : RtspStreamBase2
{
    public H264Stream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetRequestUri()
    {
        return "/mobotix.h264";
    }

    protected override int GetDefaultPort()
    {
        // Standard RTSP port, used when the connection gives no port.
        return 554;
    }
}
