using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The MPEG-4 stream of GeoVision's bullet cameras (GeoVisionPlugin.2.cs): the RTSP stream of the vendor's MJPEG driver
/// (MideDor.JpegFrameProvider, its RTSP port read off the camera's param.cgi) on the path "/mpeg4".
/// </summary>
public class H265StreamSource : MideDor.JpegFrameProvider
{
    public H265StreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        return "/mpeg4";
    }
}
