/*
 * Supplies the RTSP media path and TCP port for a Bosch camera stream to the shared RTSP frame
 * provider.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

class BoschStreamSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public BoschStreamSource(ConnectionParameters conParams, SubStreamParameters subParams):
        base(conParams, subParams)
    {
    }


    protected override string GetMediaPath()
    {
        // MJPEG takes the mjpeg path, and only H264 on the main stream takes h264major. Every
        // other case, including any other format, falls back to h264minor.
        if (SubParams.StreamFormat == VideoStreamFormats.MJPEG)
            return "/1/mjpeg";
        else
            if (SubParams.StreamFormat == VideoStreamFormats.H264 && SubParams.StreamType == Gardalor.StreamTypes.MainStream)
                return "/1/h264major";
            else
                return "/1/h264minor";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
