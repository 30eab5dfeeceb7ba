/*
 * RTSP stream on default port 554 whose path selects channel 0 for the Major stream type and
 * channel 1 for any other type, as in /ch00/0.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

internal class RtspStreamProvider2 : CameraStreamBase
{
  public RtspStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override int GetDefaultPort()
  {
    return 554;
  }

  protected override string GetStreamPath()
  {
    string lStrUri = string.Format("/ch00/{0}", SubParams.StreamType == StreamTypes.Major ? 0 : 1);

    return lStrUri;
  }
}
