using Gardalor;
using Gardalor.RealTimeFrameProviding;

class VideoSubStreamSource : RtspStreamBase2
{
    public VideoSubStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    { }

    protected override string GetStreamPath()
    {
        // MJPEG uses one path for every stream type. H264 and all other formats choose the major
        // or minor path by stream type.
        if (SubParams.StreamFormat == Gardalor.Config.VideoStreamFormats.Mjpeg)
        {
            return "/1/mjpeg";
        }
        else
        {
            return SubParams.StreamType == StreamTypes.MajorVideo ? "/1/h264major" : "/1/h264minor";
        }
    }

    protected override int GetRtspPort()
    {
        // 554 is the standard RTSP port. The connection parameters do not change it.
        return 554;
    }
}
