/*
 * Supplies the RTSP media path and port for a camera's substreams, choosing the path from the
 * substream's format and stream type.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

class VideoSubStreamSource : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    public VideoSubStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override string GetMediaPath()
    {
        // MJPEG uses one path whatever the stream type. Otherwise Main gets the major H264 path
        // and every other type gets the minor one.
        if (SubParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg)
        {
            return "/1/mjpeg";
        }
        else
        {
            return SubParams.StreamType == Gardalor.StreamTypes.Main ? "/1/h264major" : "/1/h264minor";
        }
    }

    protected override int GetTcpPort()
    {
        // 554 is the standard default RTSP port.
        return 554;
    }
}
