using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Milesight camera's MJPEG stream over HTTP on its web port (the plug-in's fourth MJPEG stream).
/// </summary>
class MilesightMotionJpegStream : MjpegStreamBase
{
    public MilesightMotionJpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        SetServerAndPort(80);
        ContentBase = string.Format("http://{0}:{1}/mjpeg", ipAddress, port);
    }
}
