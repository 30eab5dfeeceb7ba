/*
 * Builds an RTSP path from the stream type and format, on the fixed port 554. Main uses channel 0
 * and any other type uses 1. Mpeg4AVC_AAC maps to "h264", Mjpeg to "mjpeg", and every other format
 * to "mpeg4". For example, a sub stream in Mjpeg gives "/live/1/mjpeg.sdp".
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class RtspStreamProvider : CameraStreamBase
{
    public RtspStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetStreamPath()
    {
        int ch = subParams.StreamType == StreamTypes.Main ? 0 : 1;
        string codec = "h264";
        if (subParams.StreamFormat != VideoStreamFormats.Mpeg4AVC_AAC)
        {
            codec = subParams.StreamFormat == VideoStreamFormats.Mjpeg ? "mjpeg" : "mpeg4";
        }
        return $"/live/{ch}/{codec}.sdp";
    }

    protected override int GetPort()
    {
        return 554;
    }

}
