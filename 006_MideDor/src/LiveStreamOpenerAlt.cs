/*
 * Opens a live RTSP stream like LiveStreamOpener. The lock key takes the host and the port as they
 * stand after the default of 80 is set, before Port is replaced by the camera's RTSP port. The
 * base class opens the stream inside that lock.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

public class LiveStreamOpenerAlt : CameraStreamBase
{
  private string lockKey;

  public LiveStreamOpenerAlt(ConnectionParameters conParams,
    SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool OpenStream()
  {
    base.SetDefaultPort(80);
    lockKey =
      string.Format("{0}:{1}", Host,
        Port);
    using (new HashLock<string>(lockKey))
    {
      Port =
        RtspHelper.ReadRtspPort(Credentials,
          conParams.Address);
      StreamPath =
        RtspHelper.BuildStreamPath(subParams.StreamType,
          conParams.IsMultiChannelServer, conParams.ChannelNum);
      return base.OpenStream();
    }
  }
}
