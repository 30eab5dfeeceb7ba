using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Live video and sound of the IDIS DC cameras (006 IdisCameraPlugin). Their discovery kit finds them by ONVIF and no
/// file tells their own stream paths, so the stream is the built ONVIF connection's: the RTSP URI of the sub-stream's
/// profile asked of the camera's media service, read over RTSP.
/// </summary>
internal class IdisStreamProvider : OnvifStreamConnection
{
    public IdisStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, new[] { subParams }, true)
    {
    }
}
