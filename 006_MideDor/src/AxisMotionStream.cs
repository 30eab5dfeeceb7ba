using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Axis cameras' JPEG stream (AxisDevicePlugin's JPEG formats, over HTTP as it registers them): the camera's MJPEG
/// page, the path AxisStreamingSource gives the MJPEG format ("/axis-cgi/mjpg/video.cgi", "camera=N" for another
/// source), read as JPEG pictures by the MJPEG base.
/// </summary>
public class AxisMotionStream : MjpegStreamBase
{
    public AxisMotionStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        SetServerAndPort(80);
        var source = new AxisStreamingSource(conParams, subParams).GetChannelId();
        Path2 = "/axis-cgi/mjpg/video.cgi" + (source == AxisStreamingSource.DefaultChannelString ? "" : "?camera=" + source);
        ContentBase = string.Format("http://{0}:{1}{2}", host, port, Path2);
        return base.OpenStream(token);
    }
}
