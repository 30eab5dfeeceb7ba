using Gardalor.IpDevices;
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;


/// <summary>
/// RTSP stream for AK cameras on port 554, with the path chosen by stream type.
/// </summary>
class AkSubStream : RtspFrameProvider
{
  public AkSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  // -----------------------------------------------
  // *** Media Stream

  protected override string GetMediaPath()
  {
    // The main stream maps to path "/0" and every other stream type maps to "/1".
    int subStrIdNum = (subParams.StreamType == Gardalor.StreamTypes.Main) ? 0 : 1;
    return "/" + subStrIdNum.ToString();
  }


  protected override int GetTcpPort()
  { return 554; }
}
