/*
 * Picks the RTSP path for a live stream and fixes the port at 554, the standard RTSP port. MJPEG
 * always takes the JPEG path; otherwise discreet streams use main and all others use sub.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

class RtspLiveStream : CameraStreamBase
{
    public RtspLiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        if (SubParams.StreamFormat == VideoStreamFormats.Mjpeg)
        {
            return "/live/jpeg";
        }

        if (SubParams.StreamType == StreamTypes.Discreet)
        {
            return "/live/main";
        }

        return "/live/sub";
    }

    protected override int GetRtspPort()
    {
        return 554;
    }
}
