using Gardalor.IpDevices;
using Gardalor.IpDevices.Interchanges.MSG;
using Gardalor.RealTimeFrameProviding;


/// <summary>
/// RTSP stream for AK cameras on port 554, with the path chosen by stream type.
/// </summary>
class AkSubStream : RtspStreamBase2
{
  public AkSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  { }

  // -----------------------------------------------
  // *** Media Stream

  protected override string GetStreamPath()
  {
    // Auto maps to path "/0" and every other stream type maps to "/1".
    int subStrIdNum = (subParams.StreamType == Gardalor.StreamTypes.Auto) ? 0 : 1;
    return "/" + subStrIdNum.ToString();
  }


  protected override int StreamPort()
  { return 554; }
}
