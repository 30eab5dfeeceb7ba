/*
 * A video stream provider that keeps the base frame provider's behaviour and supplies only its
 * request path and a default port of 554, the standard RTSP port.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class H264RtspStream : BaseFrameProvider2
{
    public H264RtspStream(ConnectionParameters conParams, SubStreamParameters subParams) 
        : base(conParams, subParams)
    {
    }

    protected override string GetRequestPath()
    {
        return "/mobotix.h264";
    }

    protected override int GetDefaultPort()
    {
        return 554;
    }
}
