using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// A Panasonic Business camera's MPEG-4 stream (registered over UDP): RTSP on the camera's port 554 for its nphMpeg4
/// resource with G.726 sound (README: path chosen, the nph* family of the camera's MJPEG and sound resources).
/// </summary>
public class AltVideoStream : RtspFrameProvider
{
    public AltVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.client.VideoFormat = VideoStreamFormats.MPEG4;
    }

    protected override string GetMediaPath()
    {
        int width = subParams.VideoResolution.Width > 0 ? subParams.VideoResolution.Width : 640;
        int height = subParams.VideoResolution.Height > 0 ? subParams.VideoResolution.Height : 480;
        return string.Format("/nphMpeg4/g726-{0}x{1}", width, height);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
