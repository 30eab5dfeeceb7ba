/*
 * Supplies the path and port for an RTSP frame provider: the Main stream type maps to "/ch2", any
 * other type to "/ch3", and the TCP port is fixed at 554.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class RtspStreamProvider2 : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
  public RtspStreamProvider2(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override string GetMediaPath()
  {
    if (SubParams.StreamType == Gardalor.StreamTypes.Main)
      return "/ch2";
    return "/ch3";
  }

  protected override int GetTcpPort()
  {
    return 554;
  }
}
