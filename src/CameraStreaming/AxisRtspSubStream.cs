/*
 * Opens an RTSP video sub-stream. OpenStream first asks the device over HTTP, through a param.cgi
 * list request for Network.RTSP.Port, which port RTSP uses. It then sets the path suffix for the
 * main or sub stream and hands off to the base provider's OpenStream to connect.
 */
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

namespace CameraStreaming
{
  internal class AxisRtspSubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
  {
    public AxisRtspSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
      SetServerAndPort(80);
      //Запрос HTTP порта RTSP потока.
      var httpPort = port;
      // Until this assignment, port holds the HTTP port that SetServerAndPort set up; afterwards
      // it holds the RTSP port the base connects to.
      port = CameraHelper.ReadRtspPort(
        $"http://{ipAddress}:{httpPort}{"/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port"}",
        Credentials);

      // Both stream types get the same path, and any other stream type keeps auxiliaryText as it
      // was.
      if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
      {
        auxiliaryText = ""
                      + "/mpeg4"
                      ;
      }
      else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
      {
        auxiliaryText = ""
                      + "/mpeg4"
                      ;
      }

      return base.OpenStream(token);
    }
  }
}
