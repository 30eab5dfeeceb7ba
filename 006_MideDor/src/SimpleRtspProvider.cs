/*
 * RTSP frame provider on TCP port 554 that requests /main for the Main stream type and /sub for
 * every other type.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

internal class SimpleRtspProvider : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
  public SimpleRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override string GetMediaPath()
  {
    if (subParams.StreamType != Gardalor.StreamTypes.Main)
    {
      return "/sub";
    }
    return "/main";
  }

  protected override int GetTcpPort()
  {
    return 554;
  }
}
