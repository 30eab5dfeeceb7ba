using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

class BoschStreamSource : CameraStreamBase
{
    public BoschStreamSource(ConnectionParameters conParams, SubStreamParameters subParams):
        base(conParams, subParams)
    {
    }


    /// <summary>
    /// JPEG uses mjpeg and the MPEG main stream uses h264major. Every other case, including MPEG
    /// substreams, falls through to h264minor.
    /// </summary>
    protected override string GetStreamPath()
    {
        if (SubParams.StreamFormat == VideoStreamFormats.JpegStream)
            return "/1/mjpeg";
        else
            if (SubParams.StreamFormat == VideoStreamFormats.MpegStream && SubParams.StreamType == StreamTypes.MainStream)
                return "/1/h264major";
            else
                return "/1/h264minor";
    }

    /// <summary>
    /// Always the standard RTSP port, whatever the connection parameters say.
    /// </summary>
    protected override int GetRtspPort()
    {
        return 554;
    }
}
