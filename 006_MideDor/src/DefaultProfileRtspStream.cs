/*
 * Describes an RTSP stream on a fixed port whose URL path depends on whether the major stream is
 * requested.
 */
using Gardalor.RealTimeFrameProviding;

public class DefaultProfileRtspStream : BaseAvStreamProvider
{
    public const int RtspPort = 10554;

    public DefaultProfileRtspStream(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        StreamOptions2.SetMajorStreamEnabled(true);
    }

    protected override int GetPort()
    {
        return RtspPort;
    }

    protected override string GetUrlPath()
    {
        // MAJOR yields DefaultProfile-01 and every other stream type yields DefaultProfile-02.
        int streamType = (subParams.StreamType == Gardalor.StreamTypes.MAJOR ? 1 : 2);
        return $"/rtsp/unicast/DefaultProfile-0{streamType}";
    }
}
