using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

namespace CameraStreaming
{
  internal class AxisRtspSubStream : StreamHelpers.RtspMotionStreamBase
  {
    public AxisRtspSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
      ParseAddress(80);
      //Запрос HTTP порта RTSP потока.
      var httpPort = Port;
      // Read the RTSP port over the HTTP port parsed above, then overwrite Port with it.
      Port = ConfigReader.ReadPort(
        $"http://{Host}:{httpPort}{"/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port"}",
        Credentials);

      // Both stream types use the same "/mpeg4" path; any other type leaves RtspPath unchanged.
      if (SubStreamSettings.StreamType == StreamTypes.MainStream)
      {
        RtspPath = ""
                      + "/mpeg4"
                      ;
      }
      else if (SubStreamSettings.StreamType == StreamTypes.SubStream)
      {
        RtspPath = ""
                      + "/mpeg4"
                      ;
      }

      return base.OpenStream(token);
    }
  }
}
