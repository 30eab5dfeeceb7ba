using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

internal class SimpleRtspProvider : CameraStreamBase
{
  public SimpleRtspProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  /// <summary>
  /// Every stream type other than Major uses "/sub".
  /// </summary>
  protected override string GetStreamPath()
  {
    if (SubParams.StreamType != StreamTypes.Major)
    {
      return "/sub";
    }
    return "/main";
  }

  protected override int GetDefaultPort()
  {
    // 554 is the standard RTSP port.
    return 554;
  }
}
