using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

// Its path override is the base's GetMediaPath (by its use: the RTSP path, null for a stream it has none of); the
// left-out CameraCapabilitiesProvider.cs's provider waits on hidden members.
class LiveMediaStream : RtspFrameProvider
{
  public LiveMediaStream(ConnectionParameters conParams, SubStreamParameters subParams) :
    base(conParams, subParams) { }

  /// <summary>
  /// Only the main and sub stream types have a path; any other type returns null.
  /// </summary>
  protected override string GetMediaPath()
  {
    string path = null;
    if (subParams.StreamType == Gardalor.StreamTypes.Main)
    {
      path = "/live_st1";
    }
    else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
    {
      path = "/live_st2";
    }

    return path;
  }

  /// <summary>
  /// The RTSP port is fixed here and is not read from the camera.
  /// </summary>
  protected override int GetTcpPort() { return 554; }
}
